/*
 * Saves a numbered PNG screenshot on every frame while enabled, for turning gameplay into an image
 * sequence.
 */
using UnityEngine;

namespace com.drarezo.utilities.visual.capture {
    public class CapturePictures : MonoBehaviour
    {
        public string FileName = "C:\\Users\\Public\\Documents\\112";
        public int Framerate = 20;
        public int Supersize = 1;

        private int i = 0;

        private void Start() {
            // A fixed capture framerate makes game time advance 1/Framerate per frame, whatever
            // the real rendering speed.
            Time.captureFramerate = Framerate;
        }

        private void OnEnable() {
            i = 0;
        }

        void Update()
        {   

            // Each file name ends in a five-digit zero-padded index, so frame 42 ends in
            // "00042.png".
            ScreenCapture.CaptureScreenshot(string.Format("{0}{1:00000}.png", FileName, i), 1);
            i++;
        }
    }
}
