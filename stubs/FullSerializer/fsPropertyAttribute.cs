// Stand-in for FullSerializer's [fsProperty]: serialize this member (even non-public), optionally under another JSON name.
using System;

namespace FullSerializer
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute
	{
		public string Name;

		public fsPropertyAttribute() : this(string.Empty) { }
		public fsPropertyAttribute(string name) { Name = name; }
	}
}
