/*
 * Loads a mail attachment image from the streaming assets Attachments folder into a reusable
 * texture. It then sizes the RawImage and its parent to the image. Height reports the image's rect
 * height, or zero when nothing was loaded.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.mails
{
    public class Attachment : MonoBehaviour
    {
        public RawImage attachmentImage;
        public static readonly string DIRECTORY = Application.streamingAssetsPath + "/Mails/Attachments/";
        public RectTransform rectTransform;
        public RectTransform parentTransform;
        private Texture2D texture;

        private void Awake()
        {
            // A single texture is reused by every Init; LoadImage replaces its size with that of
            // the decoded file.
            texture = new Texture2D(389, 310, TextureFormat.RGB24, false);
        }

        public float Height
        {
            get {
                if (attachmentImage.texture != null) {
                    return rectTransform.rect.height;
                }
                return 0;
            }
        }

        public void Init(string file)
        {
            // Cleared first, so a missing or undecodable file leaves no image and Height returns
            // 0.
            attachmentImage.texture = null;
            string loadedFile = DIRECTORY + file;
            if (File.Exists(loadedFile))
            {
                var rawData = File.ReadAllBytes(loadedFile);
                if (texture.LoadImage(rawData))
                {
                    attachmentImage.texture = texture;
                    parentTransform.sizeDelta = new Vector2(parentTransform.sizeDelta.x, texture.height);
                    rectTransform.sizeDelta = new Vector2(texture.width, 0);
                }
            }
        }
        
    }
}
