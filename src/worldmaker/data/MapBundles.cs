/*
 * Picks and loads the built-in map asset bundle whose tile bounding box contains a requested tile
 * range, delivering it through a coroutine response object. Find scans the named boxes and hands
 * the first match to LoadBundle. LoadBundle reuses the tracked bundle if the name matches,
 * otherwise unloads it, then reuses any bundle of that name Unity already has loaded, and only
 * then loads the file asynchronously. A completion callback records each newly loaded file as the
 * single tracked bundle, which is the state all calls share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.templates;

namespace com.drarezo.worldmaker.data
{
    public static class MapBundles
    {
        /// <summary>
        /// A bundle is chosen only when the whole tile range lies inside one box. The boxes' x
        /// ranges do not overlap, so at most one entry can match. If none matches, the coroutine
        /// ends without touching result.
        /// </summary>
        public static IEnumerator Find(long startTx, long startTy, long endTx, long endTy, CoroutineResponse<AssetBundle> result)
        {
            foreach (var item in mapBboxes)
            {
                if (IsInBbox(startTx, startTy, endTx, endTy, item.Value))
                {
                    yield return LoadBundle(item.Key, result);
                    break;
                }
            }
        }

        static IEnumerator LoadBundle(string name, CoroutineResponse<AssetBundle> result)
        {
            //if we already loaded one - return it, if not - unload current and get the asnew
            if (currentLoadedMapBundle != null)
            {
                if (currentLoadedMapBundle.name == name)
                {
                    result.responseObject = currentLoadedMapBundle;
                    yield break;
                }
                // Unload(true) also destroys objects already loaded from the old bundle, so
                // anything still using them loses its assets.
                currentLoadedMapBundle.Unload(true);
            }

            // Covers a bundle of the requested name that Unity has loaded but that is not the
            // tracked one. It is returned without becoming the tracked bundle.
            var bundles = AssetBundle.GetAllLoadedAssetBundles();
            if (bundles.Where(b => b.name == name).Count() > 0)
            {
                result.responseObject = bundles.Where(b => b.name == name).First();
                yield break;
            }


            //check if this gets called after the app quits
            if (CityTileMap.END_THREADS) { yield break; }
            var bundleLoadRequest = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/BuiltinMaps/Bundles/" + name);
            // The completion handler, not this coroutine, records the new bundle as the tracked
            // one, so the next request for the same name takes the early return above.
            bundleLoadRequest.completed += LoadingComplete;
            yield return bundleLoadRequest;

            result.responseObject = bundleLoadRequest.assetBundle;
        }

        static void LoadingComplete(AsyncOperation obj)
        {
            currentLoadedMapBundle = (obj as AssetBundleCreateRequest).assetBundle;
        }

        /// <summary>
        /// Bounds are inclusive. The range (8800, 5370) to (8810, 5380) passes all four checks
        /// against the box (8797, 5361, 8818, 5386), while a range ending at x 8819 fails.
        /// </summary>
        static bool IsInBbox(long startTx, long startTy, long endTx, long endTy, BundleBbox bundleBbox)
        {
            if (startTx >= bundleBbox.startX && startTy >= bundleBbox.startY &&
                endTx <= bundleBbox.endX && endTy <= bundleBbox.endY)
                return true;
            return false;
        }

        /// <summary>
        /// Keys are bundle file names under BuiltinMaps/Bundles in the streaming assets path. Each
        /// value gives start x, start y, end x and end y in the same tile coordinates Find
        /// receives.
        /// </summary>
        static Dictionary<string, BundleBbox> mapBboxes = new Dictionary<string, BundleBbox>()
        {
            { "graphictiles.berlin", new BundleBbox(8797, 5361, 8818, 5386) },
            { "graphictiles.istanbul", new BundleBbox(9493, 6124, 9517, 6145) },
            { "graphictiles.london", new BundleBbox(8176, 5436, 8198, 5455) },
            { "graphictiles.madrid", new BundleBbox(8015, 6164, 8031, 6184) },
            { "graphictiles.moscow", new BundleBbox(9892, 5108, 9914, 5127) },
            { "graphictiles.paris", new BundleBbox(8289, 5628, 8305, 5644) },
            { "graphictiles.rome", new BundleBbox(8748, 6073, 8768, 6103) },
            { "graphictiles.warsaw", new BundleBbox(9140, 5384, 9160, 5404) }
        };

        private struct BundleBbox
        {
            public int startX;
            public int startY;
            public int endX;
            public int endY;

            public BundleBbox(int startX, int startY, int endX, int endY)
            {
                this.startX = startX;
                this.startY = startY;
                this.endX = endX;
                this.endY = endY;
            }
        }

        class LoadedBundle
        {
            public int usages;
            public readonly AssetBundle bundle;

            public LoadedBundle(AssetBundle bundle)
            {
                this.bundle = bundle;
                this.usages = 1;
            }
        }
        /// <summary>
        /// Only one bundle is tracked at a time. It is replaced by each completed file load and
        /// unloaded when a bundle of a different name is requested.
        /// </summary>
        static AssetBundle currentLoadedMapBundle;

    }
}
