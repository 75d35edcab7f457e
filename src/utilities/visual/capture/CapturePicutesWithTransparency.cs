/*
 * Recovers per-pixel transparency by rendering the same frame twice, once against white and once
 * against black, and comparing the two images. Every Update while isCapture is set does this. It
 * sets a global shader background colour, refreshes the optional video screens, renders every
 * camera into the white or black texture and reads it back. It then combines the two images pixel
 * by pixel into an RGBA texture saved as a numbered PNG.
 */
using UnityEngine;
using System.IO;

namespace com.drarezo.utilities.visual.capture
{
    public class CapturePicutesWithTransparency : MonoBehaviour
    {
        public string savePath = @"C:\Users\Public\Documents";
        public string filePrefix = "capture";

        public int Framerate = 20;

        public int resWidth = 640;
        public int resHeight = 320;

        public Camera[] captureCameras;
        public bool isCapture = false;

        public static bool whitePass = false;
        public PlayVideoManually[] screensToUpdate;

        private RenderTexture rtW;
        private RenderTexture rtB;
        private Texture2D screenShotW; 
        private Texture2D screenShotB;
        private Texture2D screenShotR;

        private int fileNo = 1;

        void Start()
        {
            // Fixes game time at 1/Framerate per Update so each saved image is one evenly spaced
            // step.
            Time.captureFramerate = Framerate;

            rtW = new RenderTexture(resWidth, resHeight, 24);
            rtB = new RenderTexture(resWidth, resHeight, 24);
            screenShotW = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            screenShotB = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            screenShotR = new Texture2D(resWidth, resHeight, TextureFormat.RGBA32, false);
        }

        void Update()
        {
            if (!isCapture)
            {
                return;
            }

            Shader.SetGlobalColor("_TransparencyHelper_BackgroundColor", Color.white);

            // Re-blits each screen's current video frame after the global colour change, so its
            // render texture matches this pass.
            if (screensToUpdate != null) { foreach (var screen in screensToUpdate) { screen.UpdateTexture(); } }

            RenderTexture.active = rtW;
            foreach (Camera c in captureCameras)
            {
                c.backgroundColor = Color.white;
                c.targetTexture = rtW;
                c.Render();
                c.targetTexture = null;
            }
            screenShotW.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            RenderTexture.active = null;

            Shader.SetGlobalColor("_TransparencyHelper_BackgroundColor", Color.black);

            if (screensToUpdate != null) { foreach (var screen in screensToUpdate) { screen.UpdateTexture(); } }

            RenderTexture.active = rtB;
            foreach (Camera c in captureCameras)
            {
                c.backgroundColor = Color.black;
                c.targetTexture = rtB;
                c.Render();
                c.targetTexture = null;
            }
            screenShotB.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            RenderTexture.active = null;

            // Reads every pixel on the CPU, column by column, which costs resWidth × resHeight
            // GetPixel pairs per saved frame.
            for (int i=0; i<resWidth; i++)
            {
                for (int k=0; k<resHeight; k++)
                {
                    var px_cB = screenShotB.GetPixel(i, k);
                    var px_cW = screenShotW.GetPixel(i, k);

                    // An opaque pixel looks the same on both backgrounds, so the difference is 0
                    // and alpha 1. A fully transparent pixel shows white against black, a
                    // difference of 3/3, so alpha is 0. Example: white pass 0.75 and black pass
                    // 0.25 on every channel give alpha 0.5.
                    var transparency = 1.0f - (px_cW.r - px_cB.r + (px_cW.g - px_cB.g) + (px_cW.b - px_cB.b)) / 3;
                    // Colour is the average of the two passes.
                    var px_cR = new Color((px_cB.r + px_cW.r) / 2.0f, (px_cB.g + px_cW.g) / 2.0f, (px_cB.b + px_cW.b) / 2.0f, transparency);

                    screenShotR.SetPixel(i, k, px_cR);
                }
            }

            var bytes = screenShotR.EncodeToPNG();

            // Example: fileNo 12 gives "capture-00012.png" under savePath.
            string filename = string.Format(@"{0}\{1}-{2:00000}.png", savePath, filePrefix, fileNo);
            fileNo++;
            File.WriteAllBytes(filename, bytes);
        }
    }
}
