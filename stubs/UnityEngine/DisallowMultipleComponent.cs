// Stand-in for UnityEngine's DisallowMultipleComponent: AddComponent refuses a second one on the same GameObject.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
