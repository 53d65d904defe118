/*
 * Fixed-size dialog that shows an add-in's about text with its icon, centered on its parent and
 * closed by OK or Enter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox.Core.BaseGUI
{
    public class AboutForm : Form
    {
        public AboutForm(string title, string description, string version, string email, string authors, Icon icon)
        {
            Text = "About " + title;
            Icon = icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 220);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Turning UseMnemonic off keeps ampersands in the text literal. The five parts appear
            // separated by blank lines, with email last.
            Controls.Add(new Label { Dock = DockStyle.Fill, Padding = new Padding(10), UseMnemonic = false,
                Text = string.Join(Environment.NewLine + Environment.NewLine, title, description, version, authors, email) });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
