// Stand-in for UnityEngine's RuntimeInitializeOnLoadMethodAttribute: marks static methods that Host.Start calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// This has only two load types and lacks Unity's others, such as SubsystemRegistration.
	/// </summary>
	public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

	[AttributeUsage(AttributeTargets.Method)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; }
		public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}
