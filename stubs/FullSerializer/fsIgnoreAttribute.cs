// Stand-in for FullSerializer's [fsIgnore]: the field or property is never serialized.
using System;

namespace FullSerializer
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsIgnoreAttribute : Attribute { }
}
