using System;
using System.Reflection;
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.utils {

	/// <summary>
	/// This is designed to allow including/excluding registration commands from the CommandHandlerSystem based on the
	/// value of a bool that is set on the attribute. By default, these methods will not be included in
	/// builds.
	/// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class PublicCommandHandler : Attribute {
		public bool unlocked = false;

		/// <summary>
		/// Registers public handlers with a delegate filter
		/// </summary>
		/// <param name="inst">Inst.</param>
		/// <param name="attrSelector">Attr selector.</param>
		public static List<string> RegisterPublicHandlers<T>(T inst, Func<PublicCommandHandler, bool> attrSelector) {
			var result = new List<string>();
			// Uses the static type T, not inst's runtime type, so methods declared only on a
			// subclass are not seen.
			var type = typeof(T);

			// Register public methods
			MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (MethodInfo method in methods) {
				var attrs = method.GetCustomAttributes(typeof(PublicCommandHandler), true);
				foreach (object attribute in attrs) {
					var testAttr = attribute as PublicCommandHandler;
					// With AllowMultiple false a method has at most one such attribute, so it is
					// registered once.
					if (testAttr != null && attrSelector(testAttr)) {
						CommandHandlers.RegisterCommandHandler(method, inst);
						result.Add(method.Name);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Registers the initial handlers. Depending on the Config, developer console is either shown completely, or
		/// hidden, in which case only the methods marked as PublicCommandHandlers, with unlocked = true, are registered.
		/// </summary>
		/// <param name="inst">Inst.</param>
		public static List<string> RegisterInitialHandlers<T>(T inst) {
			// show entire dev console if dev option enabled
			if (Config.instance.devConfig.devCommands) {
				CommandHandlers.RegisterCommandHandlers(inst);
				return null;
			}
			return RegisterPublicHandlers<T>(inst, Filter<T>);
		}

		// Private Filter needed for anonymous method parameter callback to mimic LINQ parameter
		private static bool Filter<T>(PublicCommandHandler a) {
			// The constant is compared with unlocked, so only handlers marked unlocked = true
			// pass.
			const bool LOCKED = true; // alias for more readable code below
			// return true if binding is a match and not locked (this is the "optional compile")
			return a.unlocked == LOCKED;
		}
    }
}
