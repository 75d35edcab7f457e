// Stand-in for UnityEngine's WWW: the old download API, built on UnityWebRequest like Unity's own.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = new UnityWebRequest(url, "POST") { downloadHandler = new DownloadHandler(), uploadData = postData };
            foreach (KeyValuePair<string, string> header in headers)
                request.SetRequestHeader(header.Key, header.Value);
            request.SendWebRequest();
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public string error
        {
            get { return request.isDone ? request.error : null; }
        }

        public byte[] bytes
        {
            get { return Finished() ? request.downloadHandler.data ?? new byte[0] : new byte[0]; }
        }

        public string text
        {
            get { return Finished() ? request.downloadHandler.text : ""; }
        }

        // A new texture on each read, as in Unity; not an image gives Unity's 8x8 stand-in texture.
        public Texture2D texture
        {
            get { return DownloadHandlerTexture.Decode(Name(), bytes) ?? new Texture2D(8, 8); }
        }

        // No bundle format exists here, so the data never reads as a bundle.
        public AssetBundle assetBundle
        {
            get
            {
                if (Finished())
                    Debug.LogError("The AssetBundle '" + request.url + "' can't be loaded because it was not built with the right version or build target.");
                return null;
            }
        }

        public AudioClip GetAudioClip()
        {
            return DownloadHandlerAudioClip.Blank(Name(), bytes);
        }

        public void Dispose()
        {
            request.Dispose();
        }

        string Name()
        {
            return Path.GetFileNameWithoutExtension(request.url);
        }

        // Unity waits for a local file; a download still running gives no data yet.
        bool Finished()
        {
            if (!request.isDone && UnityWebRequest.LocalPath(request.url) != null)
                request.Wait();
            if (!request.isDone)
                Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
            return request.isDone;
        }
    }
}
