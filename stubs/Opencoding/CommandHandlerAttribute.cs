// Stand-in for Opencoding's CommandHandlerAttribute: marks a method as a developer console command.
using System;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class CommandHandlerAttribute : Attribute
	{
		public string Description;
	}
}
