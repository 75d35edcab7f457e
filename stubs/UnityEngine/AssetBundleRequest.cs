// Stand-in for UnityEngine's AssetBundleRequest: the operation of loading assets out of a bundle.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; }
    }
}
