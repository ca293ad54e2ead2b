using System.Drawing;

namespace Tool
{
    /// <summary>
    /// The icons the tool hands to the designer. The icon files are not part of the sources, so each
    /// is a blank placeholder of its size.
    /// </summary>
    public static class General
    {
        public static Icon toolinstance16_32 { get { return blank(16); } }
        public static Icon toolinstance24_32 { get { return blank(24); } }
        public static Icon toolinstance32_32 { get { return blank(32); } }
        public static Icon toolinstance48_32 { get { return blank(48); } }
        public static Icon toolglobal16_32 { get { return blank(16); } }
        public static Icon toolglobal32_32 { get { return blank(32); } }

        private static Icon blank(int size)
        {
            using (var bitmap = new Bitmap(size, size))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
