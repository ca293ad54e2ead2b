using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// Anything drawn on the design surface. Its rectangle is what the controller hit-tests,
    /// moves and resizes; Parent is the batch or change set that holds it, if any.
    /// </summary>
    public abstract class SurfaceObject : IDrawable
    {
        public virtual Rectangle Rectangle { get; set; }

        public SurfaceContainerObject Parent { get; set; }

        public abstract void Draw(Pen pen, Graphics graphics);
    }

    /// <summary>
    /// A named frame around operations (a batch or a change set). A frame that was never given a
    /// rectangle, as when it is read back from a design, encloses its operations with a margin.
    /// </summary>
    public abstract class SurfaceContainerObject : SurfaceObject
    {
        private static readonly Font CaptionFont = new Font("Arial", 8f);
        private Rectangle _rectangle;

        protected SurfaceContainerObject(string name)
        {
            Name = name;
            Operations = new List<Operation>();
        }

        public string Name { get; set; }

        public List<Operation> Operations { get; set; }

        protected abstract int Margin { get; }

        protected abstract Color FrameColor { get; }

        public override Rectangle Rectangle
        {
            get
            {
                if (_rectangle.IsEmpty && Operations.Count > 0)
                {
                    Rectangle bounds = Operations[0].Rectangle;
                    foreach (Operation operation in Operations)
                    {
                        bounds = Rectangle.Union(bounds, operation.Rectangle);
                    }
                    bounds.Inflate(Margin, Margin);
                    return bounds;
                }
                return _rectangle;
            }
            set { _rectangle = value; }
        }

        /// <summary>
        /// A copy with the same rectangle, name and parent, and its own list of the same
        /// operations.
        /// </summary>
        public virtual SurfaceContainerObject Clone()
        {
            SurfaceContainerObject copy = (SurfaceContainerObject)MemberwiseClone();
            copy.Operations = new List<Operation>(Operations);
            return copy;
        }

        public override void Draw(Pen pen, Graphics graphics)
        {
            Rectangle rectangle = Rectangle;
            using (Pen framePen = new Pen(FrameColor, pen.Width))
            {
                framePen.DashStyle = DashStyle.Dash;
                graphics.DrawRectangle(framePen, rectangle);
            }
            using (Brush brush = new SolidBrush(FrameColor))
            {
                graphics.DrawString(Name ?? string.Empty, CaptionFont, brush, rectangle.Left + 2, rectangle.Top + 1);
            }
        }
    }
}
