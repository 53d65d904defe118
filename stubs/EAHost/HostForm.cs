// Stand-in for the EA program (EA itself is not to be had here): a small window that opens the
// model file named on the command line, loads the RAMI add-in and does EA's part for it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EA;
using RAMIToolbox;

namespace EAHost
{
    public class HostForm : Form
    {
        private readonly Repository _repository;
        private readonly RAMIAddIn _addIn = new RAMIAddIn();
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ToolStripMenuItem _extensions = new ToolStripMenuItem("Extensions");
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly Dictionary<string, Form> _windows = new Dictionary<string, Form>();

        [STAThread]
        public static void Main(string[] args)
        {
            // As EA does, what an add-in throws is shown, and the program goes on.
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "Add-in error");
            Application.Run(new HostForm(args[0]));
        }

        public HostForm(string path)
        {
            Text = "EA Host - " + path;
            ClientSize = new Size(520, 760);
            _repository = new Repository(path) { ShowWindow = ShowAddinWindow };
            _addIn.EA_Connect(_repository);
            _addIn.EA_FileOpen(_repository);
            var menu = new MenuStrip();
            menu.Items.Add(_extensions);
            _extensions.DropDownItems.Add("");
            _extensions.DropDownOpening += (s, e) =>
            {
                _extensions.DropDownItems.Clear();
                AddMenu(_extensions, "");
            };
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.AddRange(new Control[] { _tree, menu, statusStrip });
            MainMenuStrip = menu;
            // Selecting a node only sets Context here; EA also tells the add-in of the change
            // through EA_OnContextItemChanged.
            _tree.AfterSelect += (s, e) => _repository.Context = e.Node.Tag;
            _tree.DoubleClick += (s, e) =>
            {
                if (_tree.SelectedNode?.Tag is Diagram diagram)
                {
                    _repository.OpenDiagram(diagram.DiagramID);
                    Reload();
                }
            };
            // Add-in windows change the model too: write it back when the user comes back here.
            Activated += (s, e) => Reload();
            FormClosing += (s, e) =>
            {
                // Closing calls only EA_FileClose; EA also calls EA_Disconnect on the add-in as it
                // shuts down.
                _addIn.EA_FileClose(_repository);
                _repository.Save();
            };
            Reload();
        }

        private void AddMenu(ToolStripMenuItem parent, string menuName)
        {
            // Menus are asked for only at the "MainMenu" location here, while EA also asks add-ins
            // for the items of its tree and diagram context menus.
            object items = _addIn.EA_GetMenuItems(_repository, "MainMenu", menuName);
            foreach (string item in items as string[] ?? new[] { (string)items }.Where(i => i != null))
            {
                if (item.StartsWith("-"))
                {
                    var submenu = new ToolStripMenuItem(item.Substring(1));
                    AddMenu(submenu, item);
                    parent.DropDownItems.Add(submenu);
                    continue;
                }
                bool isEnabled = true, isChecked = false;
                _addIn.EA_GetMenuState(_repository, "MainMenu", menuName, item, ref isEnabled, ref isChecked);
                var menuItem = new ToolStripMenuItem(item) { Enabled = isEnabled, Checked = isChecked };
                menuItem.Click += (s, e) => RunCommand(menuName, item);
                parent.DropDownItems.Add(menuItem);
            }
        }

        private void RunCommand(string menuName, string item)
        {
            try
            {
                _addIn.EA_MenuClick(_repository, "MainMenu", menuName, item);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, item);
            }
            Reload();
        }

        private void ShowAddinWindow(string title, object control)
        {
            if (!_windows.TryGetValue(title, out Form window))
            {
                // Add-in windows open as separate forms beside this one and are hidden rather than
                // closed, where EA shows them in docked windows of its own.
                window = _windows[title] = new Form { Text = title, ClientSize = new Size(280, 420), StartPosition = FormStartPosition.Manual, Location = new Point(Right + 10, Top) };
                ((Control)control).Dock = DockStyle.Fill;
                window.Controls.Add((Control)control);
                window.FormClosing += (s, e) =>
                {
                    if (e.CloseReason != CloseReason.UserClosing) return;
                    e.Cancel = true;
                    window.Hide();
                };
            }
            window.Show(this);
            window.Activate();
        }

        // Writes the model back to its file and shows it again where it changed.
        private void Reload()
        {
            Diagram current = _repository.GetCurrentDiagram();
            _status.Text = current == null ? "No diagram open" : $"Open diagram: {current.Name} ({current.DiagramObjects.Count} objects)";
            if (!_repository.Save() && _tree.Nodes.Count > 0) return;
            object selected = _repository.Context;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            _tree.Nodes.AddRange(_repository.Models.Cast<Package>().Select(PackageNode).ToArray());
            _tree.ExpandAll();
            _tree.SelectedNode = Find(_tree.Nodes, selected);
            _tree.EndUpdate();
        }

        private static TreeNode Find(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode node in nodes)
            {
                var found = node.Tag == tag && tag != null ? node : Find(node.Nodes, tag);
                if (found != null) return found;
            }
            return null;
        }

        private static TreeNode Node(string text, object tag, IEnumerable<TreeNode> children) =>
            new TreeNode(text, children.ToArray()) { Tag = tag };

        private TreeNode PackageNode(Package p) => Node(p.Name, p,
            p.Packages.Cast<Package>().Select(PackageNode)
            .Concat(p.Elements.Cast<Element>().Select(ElementNode))
            .Concat(p.Diagrams.Cast<Diagram>().Select(d => Node($"{d.Name} [{d.Type}]", d,
                d.DiagramObjects.Cast<DiagramObject>().Select(o => Node("on diagram: " + _repository.GetElementByID(o.ElementID).Name, d, new TreeNode[0]))))));

        // Tags, attributes and connectors are shown under their element; selecting them selects it.
        private TreeNode ElementNode(Element e) => Node($"{e.Name} «{e.Stereotype}» [{e.Type}]", e,
            e.TaggedValues.Cast<TaggedValue>().Select(t => Node($"tag {t.Name} = {t.Value}", e, new TreeNode[0]))
            .Concat(e.Attributes.Cast<EA.Attribute>().Select(a => Node($"attribute {a.Name} ({a.Alias}) = {a.Default}", e, new TreeNode[0])))
            .Concat(e.Connectors.Cast<Connector>().Select(c => Node($"{c.Type} «{c.Stereotype}» to {_repository.GetElementByID(c.SupplierID).Name}", e, new TreeNode[0])))
            .Concat(e.Elements.Cast<Element>().Select(ElementNode)));
    }
}
