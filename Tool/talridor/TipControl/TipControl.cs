using System.Drawing;
using System.Windows.Forms;

namespace talridor.TipControl
{
    /// <summary>
    /// The tip panel placed on the dialogs: an information icon beside the tip text, which wraps
    /// to the control's width.
    /// </summary>
    public class TipControl : UserControl
    {
        private readonly PictureBox _icon = new PictureBox();
        private readonly Label _text = new Label();

        public TipControl()
        {
            _icon.Image = SystemIcons.Information.ToBitmap();
            _icon.SizeMode = PictureBoxSizeMode.CenterImage;
            _icon.Dock = DockStyle.Left;
            _icon.Width = 40;
            _text.Dock = DockStyle.Fill;
            _text.AutoSize = false;
            _text.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(_text);
            Controls.Add(_icon);
            Name = "TipControl";
            Size = new Size(400, 40);
        }

        /// <summary>
        /// Gets or sets the text of the tip.
        /// </summary>
        public string TipText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }
}
