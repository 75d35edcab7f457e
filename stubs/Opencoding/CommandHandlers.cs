// Stand-in for Opencoding's CommandHandlers: the developer console's command registry, which runs typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Opencoding.CommandHandlerSystem
{
	public static class CommandHandlers
	{
		class Command
		{
			public MethodInfo Method;
			public object Target;
			public object Owner;
		}

		static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterCommandHandler(MethodInfo method, object obj)
		{
			if (commands.TryGetValue(method.Name, out var old) && !ReferenceEquals(old.Owner, obj))
				UnityEngine.Debug.LogWarning("Command " + method.Name + " of " + method.DeclaringType.Name + " replaces the one of " + old.Method.DeclaringType.Name);
			commands[method.Name] = new Command { Method = method, Target = method.IsStatic ? null : obj, Owner = obj };
		}

		// Every [CommandHandler] method of the object's type and its base types, instance and static.
		public static void RegisterCommandHandlers(object obj)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
			var seen = new HashSet<string>();
			for (var type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
				foreach (var method in type.GetMethods(flags))
					if (method.IsDefined(typeof(CommandHandlerAttribute), true) && seen.Add(method.Name))
						RegisterCommandHandler(method, obj);
		}

		public static void UnregisterCommandHandler(string name) => commands.Remove(name);

		public static void UnregisterCommandHandlers(object obj)
		{
			foreach (var name in commands.Where(c => ReferenceEquals(c.Value.Owner, obj)).Select(c => c.Key).ToList())
				commands.Remove(name);
		}

		public static bool IsRegistered(string name) => name != null && commands.ContainsKey(name);

		// Runs a typed line: the first word names a registered command (any case), the rest are its
		// arguments, "quoted" when they hold spaces. On failure the reason is logged and returned in output.
		public static bool TryExecute(string line, out string output)
		{
			output = null;
			var words = Split(line ?? "");
			if (words.Count == 0)
				return Fail("Empty command line", out output);
			if (!commands.TryGetValue(words[0], out var command))
				return Fail("Unknown command: " + words[0], out output);
			if (command.Owner is UnityEngine.Object unityObject && unityObject == null)
				return Fail("The object of command " + words[0] + " was destroyed", out output);

			var parameters = command.Method.GetParameters();
			int given = words.Count - 1, required = parameters.Count(p => !p.HasDefaultValue);
			if (given < required || given > parameters.Length)
				return Fail(string.Format("{0} takes {1} argument(s), {2} given: {0} {3}", command.Method.Name,
					required == parameters.Length ? required.ToString() : required + "-" + parameters.Length, given, Usage(parameters)), out output);

			var args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i >= given)
				{
					args[i] = parameters[i].DefaultValue;
					continue;
				}
				if (!TryConvert(words[i + 1], parameters[i].ParameterType, out args[i]))
				{
					var type = parameters[i].ParameterType;
					return Fail(string.Format("Argument {0} of {1}: '{2}' is not a {3}{4}", parameters[i].Name, command.Method.Name, words[i + 1], type.Name,
						type.IsEnum ? " (" + string.Join(", ", Enum.GetNames(type)) + ")" : ""), out output);
				}
			}

			try
			{
				output = command.Method.Invoke(command.Target, args)?.ToString() ?? "";
				return true;
			}
			catch (TargetInvocationException e)
			{
				UnityEngine.Debug.LogException(e.InnerException);
				output = command.Method.Name + " failed: " + e.InnerException.Message;
				return false;
			}
		}

		static bool Fail(string message, out string output)
		{
			UnityEngine.Debug.LogWarning(message);
			output = message;
			return false;
		}

		static string Usage(ParameterInfo[] parameters) =>
			string.Join(" ", parameters.Select(p => p.HasDefaultValue ? "[" + p.ParameterType.Name + " " + p.Name + "]" : p.ParameterType.Name + " " + p.Name));

		static List<string> Split(string line)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			bool inWord = false;
			char quote = '\0';
			foreach (char c in line)
			{
				if (quote != '\0')
				{
					if (c == quote) quote = '\0'; else word.Append(c);
				}
				else if (c == '"' || c == '\'')
				{
					quote = c;
					inWord = true;
				}
				else if (char.IsWhiteSpace(c))
				{
					if (inWord) words.Add(word.ToString());
					word.Clear();
					inWord = false;
				}
				else
				{
					word.Append(c);
					inWord = true;
				}
			}
			if (inWord) words.Add(word.ToString());
			return words;
		}

		static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			var culture = CultureInfo.InvariantCulture;
			if (type == typeof(string)) { value = text; return true; }
			if (type == typeof(bool))
			{
				switch (text.ToLowerInvariant())
				{
					case "true": case "1": case "yes": case "on": value = true; return true;
					case "false": case "0": case "no": case "off": value = false; return true;
					default: return false;
				}
			}
			if (type == typeof(float) || type == typeof(double))
			{
				if (!double.TryParse(text, NumberStyles.Float, culture, out var number)) return false;
				value = type == typeof(float) ? (object)(float)number : number;
				return true;
			}
			if (type.IsEnum)
			{
				if (!Enum.TryParse(type, text, true, out value) || !Enum.IsDefined(type, value))
					return false;
				return true;
			}
			if (type == typeof(Vector3))
			{
				var parts = text.Trim('(', ')').Split(',');
				var xyz = new float[3];
				if (parts.Length < 2 || parts.Length > 3) return false;
				for (int i = 0; i < parts.Length; i++)
					if (!float.TryParse(parts[i], NumberStyles.Float, culture, out xyz[i])) return false;
				value = new Vector3(xyz[0], xyz[1], xyz[2]);
				return true;
			}
			try
			{
				value = Convert.ChangeType(text, type, culture);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
			{
				return false;
			}
		}
	}
}
