// Stand-in for UnityEngine's AssetBundleCreateRequest: the operation of loading a bundle from a file.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }

        internal void Complete()
        {
            Host.FrameStarted -= Complete;
            Finish();
        }
    }
}
