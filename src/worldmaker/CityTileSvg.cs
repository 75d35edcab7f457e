/*
 * Parses SVG bytes once, then renders square textures from that document at three fixed sizes,
 * each made on first request and reused after that. Rendering sets the document's size, draws it
 * to a System.Drawing bitmap, turns the bitmap into encoded image bytes and loads those into a
 * Texture2D.
 */
using System.IO;
using UnityEngine;
using Svg;
using System.Drawing;

namespace com.drarezo.worldmaker
{
    public class CityTileSvg
    {
        private const int LOW_RESOLUTION_SIZE = 256;
        private const int MEDIUM_RESOLUTION_SIZE = 1024;
        private const int HIGH_RESOLUTION_SIZE = 4096;

        /// <summary>
        /// Shared by all three sizes; GenerateTexture overwrites its Height and Width each time, so
        /// the last size requested stays set.
        /// </summary>
        private SvgDocument svgDocument;

        // Cached resolution values
        Texture2D lowResolution;
        Texture2D mediumResolution;
        Texture2D highResolution;

        public CityTileSvg(byte[] byteArray)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(byteArray))
            {
                svgDocument = SvgDocument.Open<SvgDocument>(stream);
            }
        }

        /// <summary>
        /// Caches through a null check, so a texture destroyed elsewhere compares equal to null and
        /// is rendered again on the next get.
        /// </summary>
        public Texture2D LowResolution
        {
            get
            {
                if (lowResolution == null)
                {
                    lowResolution = GenerateTexture(LOW_RESOLUTION_SIZE);
                }

                return lowResolution;
            }
        }

        public Texture2D MediumResolution
        {
            get
            {
                if (mediumResolution == null)
                {
                    mediumResolution = GenerateTexture(MEDIUM_RESOLUTION_SIZE);
                }

                return mediumResolution;
            }
        }

        public Texture2D HighResolution
        {
            get
            {
                if (highResolution == null)
                {
                    highResolution = GenerateTexture(HIGH_RESOLUTION_SIZE);
                }

                return highResolution;
            }
        }

        // Generate a texture with specified pixel height and width
        private Texture2D GenerateTexture(int size)
        {
            return GenerateTexture(size, size);
        }

        // Generate a texture with specified pixel height and width
        private Texture2D GenerateTexture(int height, int width)
        {
            // The 1×1 size is a placeholder; LoadImage resizes the texture to the bitmap's
            // dimensions.
            Texture2D texture = new Texture2D(1, 1);

            svgDocument.Height = height;
            svgDocument.Width = width;
            Bitmap bitmap = svgDocument.Draw();
            byte[] textureData = ImageToByte(bitmap);
            texture.LoadImage(textureData);

            return texture;
        }

        private byte[] ImageToByte(System.Drawing.Image img)
        {
            // ImageConverter turns the bitmap into the encoded bytes that LoadImage decodes.
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
}
