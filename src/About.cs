using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolraZo
{
    /// <summary>
    /// Modal box built in code. Because okButton has DialogResult.OK, clicking it ends ShowDialog.
    /// AcceptButton lets Enter do the same. The version text comes from Program.getProgramVersion.
    /// </summary>
    public class About : Form
    {
        private Label nameLabel;
        private Button okButton;

        public About()
        {
            nameLabel = new Label();
            nameLabel.AutoSize = true;
            nameLabel.Location = new Point(12, 15);
            nameLabel.Text = "SelriVia™ - Cymevel - Vismakoppling\r\n\r\nVersion " + Program.getProgramVersion();

            okButton = new Button();
            okButton.Location = new Point(197, 75);
            okButton.Size = new Size(75, 23);
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;

            AcceptButton = okButton;
            ClientSize = new Size(284, 110);
            Controls.Add(nameLabel);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // CenterParent centres the box over the window that owns the ShowDialog call.
            StartPosition = FormStartPosition.CenterParent;
            Text = "Om Cymevel - Vismakoppling";
        }
    }
}
