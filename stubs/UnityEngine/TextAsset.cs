// Stand-in for UnityEngine's TextAsset: the bytes of a text or binary file from Resources or a bundle.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        // UTF-8, or the encoding that a byte order mark names; the mark itself is dropped.
        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
