// Stand-in for UnityEngine.Rendering's LightProbeUsage.
namespace UnityEngine.Rendering
{
	public enum LightProbeUsage
	{
		Off,
		BlendProbes,
		UseProxyVolume,
		CustomProvided = 4
	}
}
