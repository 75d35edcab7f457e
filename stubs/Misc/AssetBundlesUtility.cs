// Stand-in for the AssetBundleManager sample's Utility: the asset-bundle folder name of the running platform.
using UnityEngine;

namespace AssetBundles
{
	public static class Utility
	{
		public static string GetPlatformName()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return "Windows";
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
					return "OSX";
				default:
					return "Linux";
			}
		}
	}
}
