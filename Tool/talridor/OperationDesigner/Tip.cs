/*
 * Draws a small tooltip-style box of text on the design surface, sized to fit the measured text
 * plus a margin. The bounding Rectangle is computed at construction and computed again on every
 * Draw from the text and the current Position, so a new Position takes effect on the next paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace talridor.OperationDesigner
{
    internal class Tip
        : SurfaceObject
    {
        #region Constants

        /// <summary>
        /// Added to both width and height of the measured text; for example, text measuring 60×14
        /// gives a 70×24 box.
        /// </summary>
        const int DEFAULT_MARGIN = 10;

        #endregion

        #region Instance Members

        private Font _font = new Font("Arial", 8f);

        private string _text;
        private Point _position;
        /// <summary>
        /// Setting this does not move Rectangle until the next Draw recomputes it.
        /// </summary>
        public Point Position
        {
            get { return _position; }
            set { _position = value; }
        }

        #endregion

        #region Instance Constructors

        public Tip(string text, Point position)
        {
            _text = text;
            _position = position;
            Rectangle = CreateRectangle();
        }

        Rectangle CreateRectangle()
        {
            // Measured with the same font that Draw uses, so the box fits the rendered text.
            var size = TextRenderer.MeasureText(_text, _font);
            size.Width += DEFAULT_MARGIN;
            size.Height += DEFAULT_MARGIN;
            return new Rectangle(_position, size);
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// The text is drawn 5 pixels in from the corner, which is half of DEFAULT_MARGIN, so it
        /// sits centred in the padding.
        /// </summary>
        public override void Draw(Pen pen, Graphics graphics)
        {
            // Create the rectangle
            Rectangle = CreateRectangle();
            // Draw the border
            graphics.DrawRectangle(
                new Pen(new SolidBrush(Color.Black)),
                Rectangle
                );
            // Create the interior
            Rectangle rectangle = new Rectangle(
                new Point(_position.X + 1, _position.Y + 1),
                new Size(Rectangle.Size.Width - 1, Rectangle.Size.Height - 2)
                );
            // Fill the interior
            graphics.FillRectangle(new SolidBrush(SystemColors.Info), rectangle);
            // And finally add the string
            graphics.DrawString(
                _text, 
                _font,
                new SolidBrush(Color.Black), 
                new Point(_position.X + 5, _position.Y + 5)
            );
        }

        #endregion
    }
}
