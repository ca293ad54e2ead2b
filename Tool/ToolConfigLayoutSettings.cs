using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tool
{
    /// <summary>
    /// Hold window pos data for layout configuration. Used for serialization.
    /// </summary>
    [Serializable()]
    public class ToolConfigLayoutSettings
    {
        ///Window position
        public Point Location;
        ///Window size
        public Size Size;
        ///If windwo is minimized, maximized or a normal window
        public FormWindowState WindowState;

        // Default values if no layout cache was found.
        public ToolConfigLayoutSettings()
        {
            // An empty Point and Size mean no stored layout; Normal is the default state.
            Location = new Point();
            Size = new Size();
            WindowState = FormWindowState.Normal;
        }
    }
}
