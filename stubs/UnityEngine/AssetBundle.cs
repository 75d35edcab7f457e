// Stand-in for UnityEngine's AssetBundle: no bundle format exists here, so loading one fails as Unity does with a bad file.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loadedBundles.ToArray();
        }

        // Finishes on the next frame with assetBundle null, after logging why.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            Debug.LogError(File.Exists(path) ? "Unable to read header from archive file: " + path : "Unable to open archive file: " + path);
            Host.FrameStarted += request.Complete;
            return request;
        }

        public bool Contains(string name)
        {
            return assets.ContainsKey(name.ToLowerInvariant());
        }

        public string[] GetAllAssetNames()
        {
            return new List<string>(assets.Keys).ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset;
            return assets.TryGetValue(name.ToLowerInvariant(), out asset) ? asset as T : null;
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest { allAssets = new List<Object>(assets.Values).ToArray() };
            request.Finish();
            return request;
        }

        /// <summary>
        /// unloadAllLoadedObjects is ignored here, whereas in Unity passing true also destroys the
        /// objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loadedBundles.Remove(this);
            Host.DestroyNow(this);
        }
    }
}
