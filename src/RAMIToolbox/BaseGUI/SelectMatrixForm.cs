/*
 * Modal picker for one layer matrix. The list shows each layer's readable matrix name in layer
 * order, and MatrixType turns the chosen row back into a matrix type string.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RAMIToolbox.Logic;

namespace RAMIToolbox.BaseGUI
{
    /// <summary>
    /// Lets the user choose one of the six layer matrices.
    /// </summary>
    public class SelectMatrixForm : Form
    {
        internal readonly ListBox Matrices = new ListBox { Dock = DockStyle.Fill };
        internal readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

        /// <summary>
        /// The rows were added in the order of RAMILayers.Names, so the selected index is a layer
        /// index. Picking the second row, "RAMI Function Matrix", gives "RAMIFunctionMatrix".
        /// </summary>
        public string MatrixType => RAMILayers.MatrixType(RAMILayers.Names[Matrices.SelectedIndex]);

        public SelectMatrixForm()
        {
            Text = "Select Matrix";
            ClientSize = new Size(280, 200);
            StartPosition = FormStartPosition.CenterParent;
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Matrices.Items.AddRange(RAMILayers.Names.Select(RAMILayers.MatrixClearname).ToArray());
            Matrices.SelectedIndex = 0;
            Controls.AddRange(new Control[] { Matrices, OkButton, cancel });
            AcceptButton = OkButton;
            CancelButton = cancel;
        }
    }
}
