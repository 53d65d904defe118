/*
 * Writes the element selected in the tree to a user-chosen XML file as an OPC UA NodeSet.
 * BuildNodeSet gives the element node ns=1;i=1 and gives each attribute, in collection order, node
 * ns=1;i=n+2. This way the object type's HasComponent references and the variables' ParentNodeId
 * point at each other.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EA;

namespace RAMIToolbox.Functions.Export
{
    /// <summary>
    /// Export the class selected in the tree as an OPC UA NodeSet: an object type with a variable
    /// per attribute.
    /// </summary>
    public static class ExportOPCLogic
    {
        private static readonly XNamespace UA = "http://opcfoundation.org/UA/2011/03/UANodeSet.xsd";

        public static void ExportOPCModel()
        {
            Repository repository = new App().Repository;
            // GetContextObject is used as an Element below, so any other kind of selection stops
            // here.
            if (repository.GetContextItemType() != ObjectType.otElement)
            {
                MessageBox.Show("Select a Class");
                return;
            }
            Element element = repository.GetContextObject();
            using (var saveFile = new SaveFileDialog { FileName = element.Name + ".xml", Filter = "XML file (*.xml)|*.xml| All Files (*.*)|*.*" })
            {
                if (saveFile.ShowDialog() == DialogResult.OK)
                {
                    using (var stream = saveFile.OpenFile())
                        BuildNodeSet(element).Save(stream);
                }
            }
        }

        internal static XDocument BuildNodeSet(Element element)
        {
            var attributes = element.Attributes.Cast<Attribute>().ToList();
            // For a class Motor with attributes Speed and Temp, this builds BrowseName "1:Motor",
            // then a reverse HasSubtype reference to a standard node and HasComponent references
            // ns=1;i=2 and ns=1;i=3.
            var objectType = new XElement(UA + "UAObjectType", new XAttribute("NodeId", "ns=1;i=1"), new XAttribute("BrowseName", "1:" + element.Name),
                new XElement(UA + "DisplayName", element.Name),
                new XElement(UA + "References", new XElement(UA + "Reference", new XAttribute("ReferenceType", "HasSubtype"), new XAttribute("IsForward", "false"), "i=58"),
                    attributes.Select((a, i) => new XElement(UA + "Reference", new XAttribute("ReferenceType", "HasComponent"), $"ns=1;i={i + 2}"))));
            // Uses the same list and the same i + 2 as above, so Speed becomes ns=1;i=2. Every
            // variable is typed String and shows its alias when one is set, else its name.
            var variables = attributes.Select((a, i) => new XElement(UA + "UAVariable",
                new XAttribute("NodeId", $"ns=1;i={i + 2}"), new XAttribute("BrowseName", "1:" + a.Name), new XAttribute("ParentNodeId", "ns=1;i=1"), new XAttribute("DataType", "String"),
                new XElement(UA + "DisplayName", string.IsNullOrEmpty(a.Alias) ? a.Name : a.Alias),
                new XElement(UA + "References",
                    new XElement(UA + "Reference", new XAttribute("ReferenceType", "HasTypeDefinition"), "i=63"),
                    new XElement(UA + "Reference", new XAttribute("ReferenceType", "HasModellingRule"), "i=78"))));
            // The single Uri entry is the namespace that index 1 in every ns=1 NodeId refers to,
            // here urn:RAMIToolbox:Motor.
            return new XDocument(new XElement(UA + "UANodeSet",
                new XElement(UA + "NamespaceUris", new XElement(UA + "Uri", "urn:RAMIToolbox:" + element.Name)), objectType, variables));
        }
    }
}
