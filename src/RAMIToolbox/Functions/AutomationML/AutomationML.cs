/*
 * Form that imports AutomationML content. OpenFile parses the chosen file, keeps every
 * InternalElement in _internalElements and lists their names. Import later turns that kept list
 * into classes with tagged values in the package selected in the tree. Opening another file
 * replaces the list, and Import before any file adds nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EA;

namespace RAMIToolbox.Functions.AutomationML
{
    /// <summary>
    /// Opens an AutomationML file, lists its InternalElements and imports them as classes into the
    /// package selected in the tree, with one tagged value per Attribute.
    /// </summary>
    public class AutomationML : Form
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };
        private List<XElement> _internalElements = new List<XElement>();

        public AutomationML()
        {
            Text = "AutomationML Interface";
            ClientSize = new Size(360, 300);
            var open = new Button { Text = "Open...", Dock = DockStyle.Top };
            var import = new Button { Text = "Import", Dock = DockStyle.Bottom };
            open.Click += (s, e) => ChooseFile();
            import.Click += (s, e) => Import();
            Controls.AddRange(new Control[] { _list, open, import });
        }

        private void ChooseFile()
        {
            // Proposes a fixed file name in the folder of the add-in's assembly. The filter offers
            // .aml files and all files.
            using (var dialog = new OpenFileDialog { Filter = "AutomationML file (*.aml)|*.aml| All Files (*.*)|*.*", FileName = "SiemensEnginesLib.aml",
                InitialDirectory = Path.GetDirectoryName(typeof(AutomationML).Assembly.Location) })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    OpenFile(dialog.FileName);
            }
        }

        internal void OpenFile(string path)
        {
            // Descendants reaches InternalElements at any depth, so nested ones become separate,
            // flat classes. Comparing LocalName matches them whatever XML namespace the file uses.
            _internalElements = XDocument.Load(path).Descendants().Where(x => x.Name.LocalName == "InternalElement").ToList();
            _list.Items.Clear();
            _list.Items.AddRange(_internalElements.Select(x => (object)(string)x.Attribute("Name")).ToArray());
        }

        internal void Import()
        {
            Package package = new App().Repository.GetTreeSelectedPackage();
            if (package == null)
            {
                MessageBox.Show("Select a package in the tree.", Text);
                return;
            }
            foreach (var internalElement in _internalElements)
            {
                Element element = package.Elements.AddNew((string)internalElement.Attribute("Name"), "Class");
                element.Update();
                // Only direct Attribute children are read, and each gives one tagged value named
                // by its Name attribute.
                foreach (var attribute in internalElement.Elements().Where(x => x.Name.LocalName == "Attribute"))
                {
                    // An Attribute without a Value child gets an empty tag value.
                    string value = attribute.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Value ?? "";
                    TaggedValue tag = element.TaggedValues.AddNew((string)attribute.Attribute("Name"), value);
                    tag.Update();
                }
            }
        }
    }
}
