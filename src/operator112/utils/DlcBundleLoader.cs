/*
 * Loads the asset bundles in the streaming-assets bundle folder and sorts their contents into two
 * lookup tables: XML text goes to conversations and MP3 or OGG audio goes to clips, each keyed by
 * file name without extension. InitializeSingleton sets the folder path and must run first.
 * LoadAssetBundles then works through the files one at a time as a coroutine. The object survives
 * scene loads, so the tables stay filled.
 */
using System.IO;

using UnityEngine;
using Assets.Scripts.General;

using System.Collections;
using com.drarezo.operator112.managers_;
using System.Collections.Generic;

using AssetBundles;

namespace com.drarezo.operator112.utils
{
    public class DlcBundleLoader : MonoBehaviourSingleton<DlcBundleLoader>
    {
        /// <summary>
        /// Stays null until InitializeSingleton runs; in that case LoadAssetBundles logs an error
        /// and loads nothing.
        /// </summary>
        private string assetBundleDir;

        /// <summary>
        /// Keyed by asset file name without extension, e.g. an asset ending in call_07.xml is
        /// stored under call_07.
        /// </summary>
        internal NiceDictionary<string, string> dlcConversations = new NiceDictionary<string, string>();
        internal NiceDictionary<string, AudioClip> dlcAudioClips = new NiceDictionary<string, AudioClip>();

        #region MonoBehaviourSingleton
        protected override void InitializeSingleton()
        {
            DontDestroyOnLoad(gameObject);

            // The Windows subfolder is fixed here; the platform name is used below only to skip
            // the file named after it.
            string platformFolderForAssetBundles = Path.Combine("AssetBundles", "Windows");
            assetBundleDir = Path.Combine(Application.streamingAssetsPath, platformFolderForAssetBundles);
        }
        #endregion

        /// <summary>
        /// Must be run with StartCoroutine, since it yields null each frame while a read or an
        /// asset load is pending.
        /// </summary>
        public IEnumerator LoadAssetBundles()
        {
            if (assetBundleDir != null && Directory.Exists(assetBundleDir))
            {
                string[] assetBundlesPaths = Directory.GetFiles(assetBundleDir);

                for (int iAssetBundle = 0; iAssetBundle < assetBundlesPaths.Length; iAssetBundle++)
                {
                    // Skips the file named after the platform and every .meta or .manifest file,
                    // so only the remaining files are opened.
                    if (Path.GetFileNameWithoutExtension(assetBundlesPaths[iAssetBundle]) != AssetBundles.Utility.GetPlatformName()
                        && ((Path.GetExtension(assetBundlesPaths[iAssetBundle]) != ".meta") && (Path.GetExtension(assetBundlesPaths[iAssetBundle]) != ".manifest")))
                    {
                        // The URL joins the folder with the file name stripped of its extension.
                        WWW www = new WWW("file:///" + Path.Combine(assetBundleDir, Path.GetFileNameWithoutExtension(assetBundlesPaths[iAssetBundle])));

                        while (!www.isDone)
                        {
                            yield return null;
                        }

                        // On a failed read the error is logged and the loop moves on to the next
                        // file.
                        if (string.IsNullOrEmpty(www.error))
                        {
                            AssetBundle bundle = www.assetBundle;

                            // Load assets:
                            AssetBundleRequest assetRequest = bundle.LoadAllAssetsAsync();

                            while (!assetRequest.isDone)
                            {
                                yield return null;
                            }

                            // Get assets:
                            Object[] assets = assetRequest.allAssets;
                            // Each asset is fetched from the bundle by its own name, so the
                            // order of allAssets and GetAllAssetNames does not matter.
                            string[] assetsPaths = bundle.GetAllAssetNames();

                            // Check if asset is a conversation or an audio clip:
                            for (int iAsset = 0; iAsset < assetsPaths.Length; iAsset++)
                            {
                                string key = Path.GetFileNameWithoutExtension(assetsPaths[iAsset]);

                                // Only .xml, .mp3 and .ogg assets are stored; any other asset in
                                // the bundle is loaded but not kept.
                                if ((Path.GetExtension(assetsPaths[iAsset]) == ".xml"))
                                {
                                    // A .xml asset that is not a TextAsset loads as null and
                                    // throws here.
                                    dlcConversations.Add(key, bundle.LoadAsset<TextAsset>(assetsPaths[iAsset]).text);
                                    Debug.Log("ADDED DLC CONVERSATION id: " + key);
                                }
                                else if (Path.GetExtension(assetsPaths[iAsset]) == ".mp3" || Path.GetExtension(assetsPaths[iAsset]) == ".ogg")
                                {
                                    dlcAudioClips.Add(key, bundle.LoadAsset<AudioClip>(assetsPaths[iAsset]));
                                }   
                            }
                        }
                        else
                        {
                            Debug.LogError(www.error);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("AssetBundle doesn't exists!");
            }
        }
    }
}
