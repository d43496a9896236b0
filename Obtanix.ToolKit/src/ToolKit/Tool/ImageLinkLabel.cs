using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A link label with an image in its left padding (the designers give it a left padding as
    /// wide as the image). While disabled the image is drawn greyed, like the text.
    /// </summary>
    public class ImageLinkLabel : LinkLabel
    {
        private Image _image;

        public ImageLinkLabel()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// The image drawn left of the text; the base class does not draw it, so it does not
        /// overlap the text.
        /// </summary>
        public new Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_image == null)
            {
                return;
            }

            int y = (ClientSize.Height - _image.Height) / 2;
            if (Enabled)
            {
                e.Graphics.DrawImage(_image, new Rectangle(0, y, _image.Width, _image.Height));
            }
            else
            {
                ControlPaint.DrawImageDisabled(e.Graphics, _image, 0, y, BackColor);
            }
        }
    }
}
