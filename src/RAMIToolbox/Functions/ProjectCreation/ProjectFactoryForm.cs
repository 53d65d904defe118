/*
 * Form that builds a project skeleton. CreateStructure adds a package named by the trimmed text
 * under the package selected in the tree, or as a new root model when none is selected. It then
 * adds one child package per RAMI layer, logs the result and closes.
 */
using System.Drawing;
using System.Windows.Forms;
using EA;
using RAMIToolbox.Logic;
using Toolbox.Core.Interfaces;

namespace RAMIToolbox.Functions.ProjectCreation
{
    /// <summary>
    /// Creates a project package with the six RAMI layer packages under the package selected in the
    /// tree, or as a new model where none is.
    /// </summary>
    public class ProjectFactoryForm : Form
    {
        internal readonly TextBox ProjectName = new TextBox { Dock = DockStyle.Top };
        private readonly IToolboxInfo _toolbox;
        private readonly Repository _repository;

        public ProjectFactoryForm(IToolboxInfo toolbox, Repository repository)
        {
            _toolbox = toolbox;
            _repository = repository;
            Text = "Create Structure";
            ClientSize = new Size(300, 80);
            var create = new Button { Text = "Create", Dock = DockStyle.Bottom };
            create.Click += (s, e) => CreateStructure();
            Controls.Add(ProjectName);
            // Added after the text box, so docking puts the label above it.
            Controls.Add(new Label { Text = "Project name:", Dock = DockStyle.Top });
            Controls.Add(create);
            AcceptButton = create;
        }

        internal void CreateStructure()
        {
            // Names made only of spaces are refused, and the form stays open.
            if (ProjectName.Text.Trim() == "")
            {
                MessageBox.Show("Enter a project name.", Text);
                return;
            }
            Package parent = _repository.GetTreeSelectedPackage();
            Package project = (parent == null ? _repository.Models : parent.Packages).AddNew(ProjectName.Text.Trim(), "");
            project.Update();
            for (int i = 0; i < RAMILayers.Names.Length; i++)
            {
                // Index 0 gives "R1 Business Layer" and index 5 gives "R6 Asset Layer". The
                // R-number prefix fits the pattern ^R(\d) that TransformItems can use to find the
                // next level's package.
                Package layer = project.Packages.AddNew(RAMILayers.PackageName(i), "");
                layer.Update();
            }
            _toolbox.Logger.Info($"Created the structure of {project.Name}");
            Close();
        }
    }
}
