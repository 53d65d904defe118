/*
 * Checks two ways of building RAMI models: the project factory form creates six layer packages in
 * a new package named after the project, and the model-kind selector adds one diagram per checked
 * layer to the context package. Each test sets the repository context before building the form.
 */
using System.Linq;
using EA;
using RAMIToolbox.BaseGUI;
using RAMIToolbox.Functions.ProjectCreation;
using Xunit;

namespace RAMIToolbox.Tests
{
    public class StructureTests
    {
        [Fact]
        public void CreateStructureAddsTheSixLayerPackages()
        {
            var host = new Host();
            host.Repository.Context = host.Package("Factory");
            var form = new ProjectFactoryForm(host.AddIn, host.Repository);
            form.ProjectName.Text = "Line 7";
            form.CreateStructure();
            Assert.Equal(new[] { "R1 Business Layer", "R2 Function Layer", "R3 Information Layer", "R4 Communication Layer", "R5 Integration Layer", "R6 Asset Layer" },
                host.Package("Line 7").Packages.Cast<Package>().Select(p => p.Name));
            // The new project package sits under the package that was the context.
            Assert.Equal(host.Package("Factory").PackageID, host.Package("Line 7").ParentID);
        }

        [Fact]
        public void AddModelAddsADiagramPerCheckedLayer()
        {
            var host = new Host();
            host.Repository.Context = host.Package("R2 Function Layer");
            var form = new SelectModelKinds();
            form.initCreateDiagramWindow("Business", host.AddIn);
            // The expected diagrams show that the Business kind passed to initCreateDiagramWindow
            // also gets a diagram, so checking index 5 adds an Asset Layer diagram after it.
            form.Kinds.SetItemChecked(5, true);
            form.CreateDiagrams();
            Assert.Equal(new[] { "Business Layer:RAMI Layers::RAMI Business Layer", "Asset Layer:RAMI Layers::RAMI Asset Layer" },
                host.Package("R2 Function Layer").Diagrams.Cast<Diagram>().Select(d => d.Name + ":" + d.Type));
        }
    }
}
