/*
 * Form for adding layer diagrams. initCreateDiagramWindow stores the toolbox and fills a checked
 * list with one diagram type per layer. The Create button then adds one diagram per checked row to
 * the package selected in the project tree. initCreateDiagramWindow has to run before Create is
 * clicked, since CreateDiagrams reads the repository through the stored toolbox.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EA;
using RAMIToolbox.Logic;
using Toolbox.Core.Interfaces;

namespace RAMIToolbox.BaseGUI
{
    /// <summary>
    /// Adds one diagram per checked layer to the package selected in the tree.
    /// </summary>
    public class SelectModelKinds : Form
    {
        internal readonly CheckedListBox Kinds = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private IToolboxInfo _toolbox;

        public bool IsVisible => Visible;

        public SelectModelKinds()
        {
            Text = "Add Model";
            ClientSize = new Size(300, 200);
            var create = new Button { Text = "Create", Dock = DockStyle.Bottom };
            create.Click += (s, e) => CreateDiagrams();
            Controls.Add(Kinds);
            Controls.Add(create);
        }

        // The parameter may name a layer, whose diagram kind is then checked.
        public void initCreateDiagramWindow(string parameter, IToolboxInfo toolbox)
        {
            _toolbox = toolbox;
            foreach (string name in RAMILayers.Names)
                Kinds.Items.Add(RAMILayers.DiagramType(name), name == parameter);
        }

        internal void CreateDiagrams()
        {
            Package package = _toolbox.AddIn.App.Repository.GetTreeSelectedPackage();
            if (package == null || Kinds.CheckedIndices.Count == 0)
            {
                // If either input is missing, the form stays open so the user can fix the choice
                // and click Create again.
                MessageBox.Show(package == null ? "Select a package in the tree." : "Check at least one kind of diagram.", Text);
                return;
            }
            foreach (int i in Kinds.CheckedIndices.Cast<int>())
            {
                // Rows follow RAMILayers.Names, so checked index 2 yields a diagram named
                // "Information Layer" of type "RAMI Layers::RAMI Information Layer".
                Diagram diagram = package.Diagrams.AddNew(RAMILayers.Names[i] + " Layer", RAMILayers.DiagramType(RAMILayers.Names[i]));
                diagram.Update();
            }
            Close();
        }
    }
}
