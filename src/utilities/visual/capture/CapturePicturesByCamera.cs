/*
 * Saves numbered PNG frames rendered by a set of cameras while isCapture is on. Start fixes the
 * capture frame rate and allocates one render texture and one readable texture at the configured
 * size. Update starts the capture coroutine when isCapture turns on and stops it when it turns
 * off. Each loop renders every camera into the shared texture, waits for the end of the frame,
 * then reads the pixels back, encodes them and writes the file.
 */
using UnityEngine;
using System.IO;
using System.Collections;

namespace com.drarezo.utilities.visual.capture
{
    public class CapturePicturesByCamera : MonoBehaviour
    {
        public string savePath = @"C:\Users\Public\Documents";
        public string filePrefix = "capture";

        public int Framerate = 20;

        public int resWidth = 640;
        public int resHeight = 320;

        public Camera[] captureCameras;
        public bool isCapture = false;

        private RenderTexture rtW;
        private Texture2D screenShotW;

        /// <summary>
        /// Not reset when capture stops, so a restarted capture keeps numbering where it left off.
        /// </summary>
        private int fileNo = 1;
        private WaitForEndOfFrame wait = new WaitForEndOfFrame();

        private bool captureRunning;
        private Coroutine captureCoroutine;

        private void Awake()
        {
            // Keeps the capturer alive across scene loads.
            DontDestroyOnLoad(this);
        }

        void Start()
        {
            // Game time then advances by a fixed 1/Framerate per frame regardless of real time,
            // for example 0.05 s per saved image at 20.
            Time.captureFramerate = Framerate;

            rtW = new RenderTexture(resWidth, resHeight, 24);
            screenShotW = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        }

        void Update()
        {
            if (!isCapture)
            {
                captureRunning = false;
                if (captureCoroutine != null)
                {
                    StopCoroutine(captureCoroutine);
                    captureCoroutine = null;
                }
                return;
            }

            if (!captureRunning)
            {
                captureRunning = true;
                captureCoroutine = StartCoroutine(CaptureCoroutine());
            }
        }

        IEnumerator CaptureCoroutine()
        {
            while (true)
            {
                RenderTexture.active = rtW;
                // Cameras render in array order into the same texture, so later cameras draw over
                // what earlier ones left, depending on their clear settings.
                foreach (Camera c in captureCameras)
                {
                    c.targetTexture = rtW;
                    c.Render();
                    c.targetTexture = null;
                }

                yield return wait;

                RenderTexture.active = rtW;
                screenShotW.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                RenderTexture.active = null;

                var bytes = screenShotW.EncodeToPNG();

                // Example: fileNo 7 gives "capture-00007.png", joined to savePath with a
                // backslash.
                string filename = string.Format(@"{0}\{1}-{2:00000}.png", savePath, filePrefix, fileNo);
                Debug.LogFormat("Exported to {0}", filename);
                fileNo++;
                File.WriteAllBytes(filename, bytes);
            }
        }
    }
}
