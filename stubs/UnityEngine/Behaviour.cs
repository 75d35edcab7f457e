// Stand-in for UnityEngine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledSelf = true;

		public bool enabled
		{
			get => enabledSelf;
			set { if (enabledSelf == value) return; enabledSelf = value; Host.EnabledChanged(this); }
		}

		public bool isActiveAndEnabled => enabledSelf && go != null && go.activeInHierarchy;
	}
}
