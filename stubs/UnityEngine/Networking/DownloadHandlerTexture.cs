// Stand-in for UnityEngine.Networking's DownloadHandlerTexture: decodes the received PNG/JPG into a Texture2D.
namespace UnityEngine.Networking
{
    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                    decoded = Decode("", data);
                return decoded;
            }
        }

        // Null when the bytes are not an image.
        internal static Texture2D Decode(string name, byte[] bytes)
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(bytes))
                return null;
            tex.name = name;
            return tex;
        }
    }
}
