// Stand-in for Opencoding's AutocompleteAttribute: names the static method that lists a parameter's values.
using System;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Parameter)]
	public class AutocompleteAttribute : Attribute
	{
		public AutocompleteAttribute(Type type, string methodName)
		{
		}
	}
}
