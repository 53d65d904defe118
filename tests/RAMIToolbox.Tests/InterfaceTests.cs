/*
 * Tests the two model exchanges: importing an AutomationML library into the package that is set as
 * context, and building an OPC UA node set from one element.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EA;
using RAMIToolbox.Functions.AutomationML;
using RAMIToolbox.Functions.Export;
using Xunit;

namespace RAMIToolbox.Tests
{
    public class InterfaceTests
    {
        [Fact]
        public void AutomationMLImportsInternalElementsWithTheirAttributesAsTags()
        {
            var host = new Host();
            host.Repository.Context = host.Package("Plating");
            // The form is used without being shown; its import lands in the package that was set
            // as Context just before.
            var form = new AutomationML();
            form.OpenFile(Path.Combine(host.AddIn.Info.AssemblyDirectory, "SiemensEnginesLib.aml"));
            form.Import();
            Assert.Equal(2 + 5, host.Package("Plating").Elements.Count);
            Assert.Equal(new[] { "Speed max=3000", "Power max=4" },
                host.Element("Motor C-3000").TaggedValues.Cast<TaggedValue>().Select(t => t.Name + "=" + t.Value));
        }

        [Fact]
        public void OPCNodeSetHasAVariablePerAttribute()
        {
            XNamespace ua = "http://opcfoundation.org/UA/2011/03/UANodeSet.xsd";
            var nodeSet = ExportOPCLogic.BuildNodeSet(new Host().Element("Sensor")).Root;
            Assert.Equal("1:Sensor", (string)nodeSet.Element(ua + "UAObjectType").Attribute("BrowseName"));
            // Each expected string is a variable's BrowseName, in namespace index 1, then its
            // DisplayName, so a variable may show a name other than its browse name, as Speed
            // shows Drehzahl.
            Assert.Equal(new[] { "1:Speed Drehzahl", "1:Temperature Temperature" },
                nodeSet.Elements(ua + "UAVariable").Select(v => v.Attribute("BrowseName").Value + " " + v.Element(ua + "DisplayName").Value));
        }
    }
}
