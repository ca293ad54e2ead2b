using System.Drawing;
using System.Drawing.Drawing2D;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// The arrow from an operation down to the next one. It has no rectangle of its own, so it is
    /// never hit by a click.
    /// </summary>
    public class Connector : SurfaceObject
    {
        public Operation StartOperation { get; set; }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public override void Draw(Pen pen, Graphics graphics)
        {
            using (Pen arrow = new Pen(pen.Color, pen.Width))
            {
                arrow.CustomEndCap = new AdjustableArrowCap(4, 4);
                graphics.DrawLine(arrow, StartPoint, EndPoint);
            }
        }
    }

    /// <summary>
    /// The arrows from the last operation to the output and the error data: down to the break
    /// point's height, across above the data box, then down into it.
    /// </summary>
    public class EndConnector : Connector
    {
        public DrawableDataPart EndPart { get; set; }

        public Point BreakPoint { get; set; }

        public override void Draw(Pen pen, Graphics graphics)
        {
            Point corner = new Point(StartPoint.X, BreakPoint.Y);
            using (Pen line = new Pen(pen.Color, pen.Width))
            {
                graphics.DrawLines(line, new[] { StartPoint, corner, BreakPoint });
                line.CustomEndCap = new AdjustableArrowCap(4, 4);
                graphics.DrawLine(line, BreakPoint, EndPoint);
            }
        }
    }
}
