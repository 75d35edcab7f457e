/*
 * Plays a numbered PNG sequence into a render texture by loading one image file from disk per
 * frame. Update adds framePerUpdate to a fractional counter on each call and reloads only when the
 * counter's integer part changes. UpdateTexture can also be called from outside to reload and
 * re-blit the current frame, optionally through renderingMaterial.
 */
using UnityEngine;
using System.IO;

namespace com.drarezo.utilities.visual.capture
{
    public class PlayVideoManually : MonoBehaviour
    {
        public Material renderingMaterial;
        public RenderTexture renderTexture;
        public string filePrefixPath;

        public float framePerUpdate = 1.0f;

        private float frameFraction = 0.0f;
        private int frame = -1;

        private Texture2D tex;

        private void Start()
        {
        }

        private void OnEnable()
        {
            // Resets playback so the next Update loads frame 0 again.
            frameFraction = 0.0f;
            frame = -1;
        }

        public void UpdateTexture()
        {
            if(frame < 0) { frame = 0; }
            if (tex == null) { tex = new Texture2D(2, 2); }

            // Example: prefix "clip_" and frame 12 read "clip_0012.png".
            var bytes = File.ReadAllBytes(string.Format("{0}{1:0000}.png", filePrefixPath, frame));
            tex.LoadImage(bytes);
            if (renderingMaterial != null)
            {
                Graphics.Blit(tex, renderTexture, renderingMaterial);

            }
            else
            {
                Graphics.Blit(tex, renderTexture);
            }
        }

        private void Update()
        {
            if (tex == null)
            {
                tex = new Texture2D(2, 2);
            }

            // With framePerUpdate 0.5 the frame changes every second Update. On the first call
            // frame is -1, so frame 0 loads at once.
            if (frame != (int)frameFraction)
            {
                frame = (int)frameFraction;
                UpdateTexture();
            }

            frameFraction += framePerUpdate;
        }
    }
}
