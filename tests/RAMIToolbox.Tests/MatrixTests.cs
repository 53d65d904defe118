/*
 * Tests the RAMI matrix on diagram 70: creating it, finding its kind by the diagram's GUID,
 * removing it, and choosing a matrix kind in the selection dialog.
 */
using System.Linq;
using System.Windows.Forms;
using EA;
using RAMIToolbox.BaseGUI;
using Toolbox.Core.Logic;
using Xunit;

namespace RAMIToolbox.Tests
{
    public class MatrixTests
    {
        [Fact]
        public void MatrixIsCreatedFoundAndRemoved()
        {
            var host = new Host();
            Diagram diagram = host.Repository.GetDiagramByID(70);
            Package package = host.Package("R1 Business Layer");
            Assert.Equal("", MatrixLogic.CheckForExistingMatrix(host.Repository, diagram.DiagramGUID));
            MatrixLogic.CreateMatrixInDiagram(host.Repository, diagram, "RAMIBusinessMatrix");
            // The diagram starts with one object, for element 60, and the matrix adds 7 × 4 = 28
            // boxes, giving 29.
            Assert.Equal(1 + 7 * 4, diagram.DiagramObjects.Count);
            Assert.Equal("RAMIBusinessMatrix", MatrixLogic.CheckForExistingMatrix(host.Repository, diagram.DiagramGUID));
            MatrixLogic.RemoveExistingMatrixFromDiagram(host.Repository, diagram.DiagramID, diagram.DiagramGUID);
            // Removal keeps only the object that was there before the matrix.
            Assert.Equal(new[] { 60 }, diagram.DiagramObjects.Cast<DiagramObject>().Select(o => o.ElementID));
            Assert.Equal(2, package.Elements.Count);
            MatrixLogic.CreateMatrixInDiagram(host.Repository, diagram, "RAMIAssetMatrix");
            // Each matrix also adds its 28 boxes as elements of the layer's package, so the second
            // creation raises the count from 2 to 30.
            Assert.Equal(2 + 7 * 4, package.Elements.Count);
        }

        [Fact]
        public void SelectMatrixFormReturnsTheChosenMatrixOrCancel()
        {
            var form = new SelectMatrixForm();
            // A modal dialog blocks the test, so the choice is made from its Shown event; index 5
            // of the list is the asset matrix.
            form.Shown += (s, e) =>
            {
                form.Matrices.SelectedIndex = 5;
                form.OkButton.PerformClick();
            };
            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal("RAMIAssetMatrix", form.MatrixType);
            var cancelled = new SelectMatrixForm();
            cancelled.Shown += (s, e) => cancelled.CancelButton.PerformClick();
            Assert.Equal(DialogResult.Cancel, cancelled.ShowDialog());
        }
    }
}
