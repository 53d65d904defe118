using System;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Toolbox.Core.BaseGUI
{
    /// <summary>
    /// The step-through window: a button per step of the config, each running its command with its
    /// parameter. Visibility and enabled state are refreshed when the user comes back to the window.
    /// </summary>
    public class StepThroughControl : UserControl
    {
        private readonly FlowLayoutPanel _steps = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };

        public Func<string, bool> IsCommandVisible { get; set; } = command => true;
        public Func<string, bool> IsCommandEnabled { get; set; } = command => true;
        public Action<string, string> ExecuteCommand { get; set; }

        public StepThroughControl()
        {
            Controls.Add(_steps);
        }

        // The config holds a step element per step: its text, its command and an optional parameter.
        public void LoadSteps(string configPath)
        {
            _steps.Controls.Clear();
            foreach (var step in XDocument.Load(configPath).Root.Elements("step"))
            {
                string command = (string)step.Attribute("command"), parameter = (string)step.Attribute("parameter") ?? "";
                var button = new Button { Text = step.Value, Tag = command, Width = 260, Height = 30 };
                button.Click += (s, e) => ExecuteCommand(command, parameter);
                _steps.Controls.Add(button);
            }
            RefreshSteps();
        }

        public void RefreshSteps()
        {
            foreach (Button button in _steps.Controls)
            {
                button.Visible = IsCommandVisible((string)button.Tag);
                button.Enabled = IsCommandEnabled((string)button.Tag);
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (ParentForm != null)
                ParentForm.Activated += (s, a) => RefreshSteps();
        }
    }
}
