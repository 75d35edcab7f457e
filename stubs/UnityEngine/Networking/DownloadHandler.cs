// Stand-in for UnityEngine.Networking's DownloadHandler: keeps the body that a request received.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] received;

        internal DownloadHandler()
        {
        }

        public byte[] data
        {
            get { return received; }
        }

        public string text
        {
            get
            {
                if (received == null)
                    return "";
                using (var reader = new StreamReader(new MemoryStream(received), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        internal void Receive(byte[] body)
        {
            received = body;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's releases the handler's native buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
