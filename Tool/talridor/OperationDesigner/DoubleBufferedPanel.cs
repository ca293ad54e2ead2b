using System.Windows.Forms;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// The design surface: a panel painted through a back buffer, so redrawing while dragging
    /// does not flicker, and repainted whole when resized.
    /// </summary>
    public class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }
    }
}
