/*
 * Wraps an HttpWebResponse so that its body can be read more than once. The first read copies the
 * whole network stream into a byte array. Later reads, as text or as a stream, are served from
 * that array. Status code and headers pass straight through to the wrapped response.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tool
{
    public class BufferedHttpWebResponse : IDisposable
    {
        private HttpWebResponse _response;
        private string _responseText;
        private byte[] _responseBytes;

        public BufferedHttpWebResponse(HttpWebResponse response)
        {
            _response = response;
        }

        public string ResponseText
        {
            get
            {
                // The text is decoded once from the buffered bytes by a StreamReader with its
                // default settings, then cached, so later calls return the same string.
                if (_responseText == null)
                {
                    using (Stream stream = GetResponseBinaryStream())
                    {
                        StreamReader sr = new StreamReader(stream);
                        _responseText = sr.ReadToEnd();
                    }
                }
                
                return _responseText;
            }
        }

        /// <summary>
        /// Re-encodes the decoded text as UTF-8, so these bytes can differ from the raw body that
        /// GetResponseBinaryStream returns.
        /// </summary>
        public Stream GetResponseStream()
        {
            // Cast the string to a byte array
            byte[] byteArray = Encoding.UTF8.GetBytes(ResponseText);

            // Return a new MemoryStream object (type Stream).
            return new MemoryStream(byteArray);
        }

        /// <summary>
        /// The body as received, read from the network on first use; each call returns a fresh
        /// stream over the same bytes.
        /// </summary>
        public Stream GetResponseBinaryStream()
        {
            if (_responseBytes == null)
            {
                using (Stream stream = _response.GetResponseStream())
                using (MemoryStream buffer = new MemoryStream())
                {
                    // The network stream is read to its end once; each later call wraps the same
                    // array in a new MemoryStream.
                    stream.CopyTo(buffer);
                    _responseBytes = buffer.ToArray();
                }
            }
            return new MemoryStream(_responseBytes);
        }

        public HttpStatusCode StatusCode
        {
            get { return _response.StatusCode; }
        }

        public WebHeaderCollection Headers
        {
            get { return _response.Headers; }
        }

        /// <summary>
        /// Closing the response keeps the buffered bytes and text, so reads that were already
        /// buffered still work afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_response != null)
            {
                _response.Close();
                _response = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
