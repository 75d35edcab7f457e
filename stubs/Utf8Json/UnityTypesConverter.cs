// Utf8Json's Unity formatters, for the stand-in: engine value types as objects of their fields ({"x":..,"y":..}), engine objects as null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Utf8Json
{
	internal sealed class UnityTypesConverter : JsonConverterFactory
	{
		private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
		{
			["UnityEngine.Rect"] = new[] { "x", "y", "width", "height" },
			["UnityEngine.Bounds"] = new[] { "center", "size" },
			["UnityEngine.Vector2Int"] = new[] { "x", "y" },
			["UnityEngine.Vector3Int"] = new[] { "x", "y", "z" },
			["UnityEngine.Keyframe"] = new[] { "time", "value", "inTangent", "outTangent" },
			["UnityEngine.LayerMask"] = new[] { "value" },
		};

		private static bool IsEngineObject(Type type)
		{
			for (; type != null; type = type.BaseType) if (type.FullName == "UnityEngine.Object") return true;
			return false;
		}

		public override bool CanConvert(Type type) =>
			type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal) && !type.IsEnum &&
			(type.IsValueType && Nullable.GetUnderlyingType(type) == null || IsEngineObject(type));

		public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options) =>
			(JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(type));

		private sealed class Converter<T> : JsonConverter<T>
		{
			private readonly bool _engineObject = IsEngineObject(typeof(T));
			private readonly MemberInfo[] _members = Members();

			private static MemberInfo[] Members()
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
				if (!Names.TryGetValue(typeof(T).FullName, out var names)) return typeof(T).GetFields(flags);
				return names.Select(n => (MemberInfo)typeof(T).GetField(n, flags) ?? typeof(T).GetProperty(n, flags)).Where(m => m != null).ToArray();
			}

			private static Type TypeOf(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

			public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (_engineObject || reader.TokenType != JsonTokenType.StartObject) { reader.Skip(); return default; }
				object box = default(T);
				while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
				{
					string name = reader.GetString();
					var member = _members.FirstOrDefault(m => m.Name == name);
					reader.Read();
					if (member == null) { reader.Skip(); continue; }
					var value = System.Text.Json.JsonSerializer.Deserialize(ref reader, TypeOf(member), options);
					if (member is FieldInfo f) f.SetValue(box, value); else ((PropertyInfo)member).SetValue(box, value);
				}
				return (T)box;
			}

			public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
			{
				if (_engineObject) { writer.WriteNullValue(); return; }
				writer.WriteStartObject();
				foreach (var member in _members)
				{
					writer.WritePropertyName(member.Name);
					var v = member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)member).GetValue(value);
					System.Text.Json.JsonSerializer.Serialize(writer, v, TypeOf(member), options);
				}
				writer.WriteEndObject();
			}
		}
	}
}
