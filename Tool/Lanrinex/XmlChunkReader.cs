using System.IO;
using System.Xml;

namespace Lanrinex
{
    /// <summary>
    /// Reads the value of the current xml node in chunks
    /// </summary>
    internal class XmlChunkReader : TextReader
    {
        XmlReader _reader;
        public XmlChunkReader(XmlReader reader)
        {
            _reader = reader;
        }
        /// <summary>
        /// Returns the number of characters read, or 0 at the end of the current node's value. The
        /// reader must be on a node that supports ReadValueChunk.
        /// </summary>
        public override int Read(char[] buffer, int index, int count)
        {
            return _reader.ReadValueChunk(buffer, index, count);
        }
    }

}
