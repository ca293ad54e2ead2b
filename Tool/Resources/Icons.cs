using System.Drawing;

namespace Tool.Resources
{
    /// <summary>
    /// The tool's images. The image files are not part of the sources, so each is a blank
    /// placeholder of the size the control shows.
    /// </summary>
    public static class Icons
    {
        public static Image Function
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
