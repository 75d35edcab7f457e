// Stand-in for UnityEngine's ScreenCapture: nothing is drawn, so a capture is a black screen-sized image.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        // Relative names go to the current directory, as in a Unity player.
        public static void CaptureScreenshot(string filename, int superSize)
        {
            File.WriteAllBytes(Path.GetFullPath(filename), CaptureScreenshotAsTexture(superSize).EncodeToPNG());
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int scale = superSize < 1 ? 1 : superSize;
            var tex = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGB24, false);
            Color[] pixels = tex.Pixels;
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Color.black;
            return tex;
        }
    }
}
