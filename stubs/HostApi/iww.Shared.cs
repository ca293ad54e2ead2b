// Stand-in for the host maker's iww.Shared library: StreamingStoreEntry, which keeps a large binary field of a
// store entry as a stream. Here the stream's bytes are kept in the entry's field as base64 text, as they are:
// the key names the host's encryption of the field, which this stand-in does not do.
using System;
using System.IO;
using TIAPI.StrongTypes;

namespace iww.Shared
{
    public class StreamingStoreEntry
    {
        private readonly IStoreEntry _entry;
        private readonly string _key;

        public StreamingStoreEntry(IStoreEntry entry, string key)
        {
            _entry = entry;
            _key = key;
        }

        /// <summary>The field as a stream at its start. The host keeps a stream under a second name; here it is the field.</summary>
        public Stream GetField(string fieldName, string streamName)
        {
            return new MemoryStream(Convert.FromBase64String((string)_entry.GetField(fieldName)));
        }

        public void SetField(string fieldName, Stream value)
        {
            var bytes = new MemoryStream();
            value.CopyTo(bytes);
            _entry.SetField(fieldName, Convert.ToBase64String(bytes.ToArray()));
        }
    }
}
