using System;
using System.IO;
using com.drarezo.operator112.UI.mails;
using com.drarezo.utilities.visual.capture;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using System.Reflection;
using com.drarezo.operator112.cameras;

namespace Game.Tests
{
    [Collection("Host")]
    public class RenderingPhysicsTests
    {
        // A 20x12 PNG (written by another encoder): blue, with one red pixel at Unity's (3, 4), counted from the bottom.
        const string AttachmentPng = "iVBORw0KGgoAAAANSUhEUgAAABQAAAAMCAYAAABiDJ37AAAAG0lEQVR42mNgYPj/n7p41MARZiCIGA3DgTcQAA2A3jAqPzGcAAAAAElFTkSuQmCC";

        // A mail's picture is decoded from its PNG file: the image shows it at the file's size and the
        // mail's layout takes its height. A file that is no image leaves the attachment empty.
        [Fact]
        public void MailAttachmentIsDecodedFromPngFile()
        {
            Host.Reset();
            var mail = new GameObject("Mail", typeof(RectTransform));
            var picture = new GameObject("Attachment", typeof(RectTransform));
            picture.transform.SetParent(mail.transform);
            var attachment = picture.AddComponent<Attachment>();
            attachment.attachmentImage = picture.AddComponent<RawImage>();
            attachment.rectTransform = (RectTransform)picture.transform;
            attachment.parentTransform = (RectTransform)mail.transform;
            string name = "rendering-test-" + Guid.NewGuid().ToString("N");
            bool made = !Directory.Exists(Attachment.DIRECTORY);
            Directory.CreateDirectory(Attachment.DIRECTORY);
            try
            {
                File.WriteAllBytes(Attachment.DIRECTORY + name + ".png", Convert.FromBase64String(AttachmentPng));
                File.WriteAllText(Attachment.DIRECTORY + name + ".txt", "no picture");

                attachment.Init(name + ".png");
                var texture = (Texture2D)attachment.attachmentImage.texture;
                Assert.Equal(20, texture.width);
                Assert.Equal(12, texture.height);
                Assert.Equal(12f, attachment.parentTransform.sizeDelta.y);
                Assert.Equal(20f, attachment.rectTransform.sizeDelta.x);
                Assert.Equal(Color.red, texture.GetPixel(3, 4));
                Assert.Equal(Color.blue, texture.GetPixel(3, 7));

                attachment.Init(name + ".txt");
                Assert.Null(attachment.attachmentImage.texture);
                Assert.Equal(0f, attachment.Height);
            }
            finally
            {
                File.Delete(Attachment.DIRECTORY + name + ".png");
                File.Delete(Attachment.DIRECTORY + name + ".txt");
                if (made)
                    Directory.Delete(Attachment.DIRECTORY);
            }
        }

        // The capture tool renders its cameras into one texture after each frame and writes it as a
        // numbered PNG of the set size; nothing is drawn, so it shows the camera's background color.
        [Fact]
        public void CaptureWritesCameraFramesAsPng()
        {
            Host.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "rendering-capture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var camera = new GameObject("Camera").AddComponent<Camera>();
                camera.backgroundColor = new Color(1f, 0.5f, 0f, 1f);
                var capture = new GameObject("Capture").AddComponent<CapturePicturesByCamera>();
                capture.savePath = dir;
                capture.resWidth = 64;
                capture.resHeight = 32;
                capture.captureCameras = new[] { camera };
                capture.isCapture = true;
                Host.Frame();
                Host.Frame();

                string first = string.Format(@"{0}\{1}-{2:00000}.png", dir, "capture", 1);
                Assert.True(File.Exists(first));
                var frame = new Texture2D(2, 2);
                Assert.True(frame.LoadImage(File.ReadAllBytes(first)));
                Assert.Equal(64, frame.width);
                Assert.Equal(32, frame.height);
                Color pixel = frame.GetPixel(10, 20);
                Assert.Equal(1f, pixel.r, 2);
                Assert.Equal(0.5f, pixel.g, 2);
                Assert.Equal(0f, pixel.b, 2);
                Assert.Null(camera.targetTexture);
            }
            finally
            {
                Host.Reset();
                Directory.Delete(dir, true);
            }
        }

        // The map camera looks straight down; a click on a marker of the "Tag" layer is not a click on
        // the city, a click beside it is. The ray goes from the mouse through the camera to the box.
        [Fact]
        public void ClickOnTagMarkerIsNotOverCity()
        {
            Host.Reset();
            var cameraObject = new GameObject("GameCamera");
            cameraObject.transform.position = new Vector3(0f, 50f, 0f);
            cameraObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Camera camera = cameraObject.AddComponent<Camera>();
            GameCamera gameCamera = cameraObject.AddComponent<GameCamera>();
            gameCamera.DisableMoving = true;
            Host.Frame();

            GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Cube);
            marker.layer = LayerMask.NameToLayer("Tag");
            marker.transform.position = new Vector3(10f, 0f, 5f);
            marker.transform.localScale = new Vector3(2f, 2f, 2f);
            MethodInfo isMouseOverCity = typeof(GameCamera).GetMethod("IsMouseOverCity", BindingFlags.Instance | BindingFlags.NonPublic);

            Host.SetMousePosition(camera.WorldToScreenPoint(new Vector3(10.9f, 0f, 4.1f)));
            Host.Frame();
            Assert.False((bool)isMouseOverCity.Invoke(gameCamera, null));
            Host.SetMousePosition(camera.WorldToScreenPoint(new Vector3(12f, 0f, 5f)));
            Host.Frame();
            Assert.True((bool)isMouseOverCity.Invoke(gameCamera, null));
            marker.layer = 0;
            Host.SetMousePosition(camera.WorldToScreenPoint(marker.transform.position));
            Host.Frame();
            Assert.True((bool)isMouseOverCity.Invoke(gameCamera, null));
        }
    }
}
