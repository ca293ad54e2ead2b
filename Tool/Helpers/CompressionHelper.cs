/*
 * Turns a string into gzip-compressed UTF-8 bytes and back, so that Decompress(Compress(s))
 * returns s.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Tool.Helpers
{
    /// <summary>
    /// Keeps cached schema text gzip-compressed.
    /// </summary>
    public static class CompressionHelper
    {
        public static byte[] Compress(string value)
        {
            var output = new MemoryStream();
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                zip.Write(bytes, 0, bytes.Length);
            }
            // This runs only after the using block has disposed the gzip stream, which writes its
            // last block and footer. ToArray still works on the closed MemoryStream.
            return output.ToArray();
        }

        public static string Decompress(byte[] value)
        {
            using (var zip = new GZipStream(new MemoryStream(value), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
