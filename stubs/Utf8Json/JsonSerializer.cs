// Stand-in for Utf8Json's JsonSerializer over System.Text.Json: public fields and properties under their own names, enums as names, compact output.
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Utf8Json
{
	public static class JsonSerializer
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			MaxDepth = 256,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			Converters = { new JsonStringEnumConverter(), new UnityTypesConverter() },
		};

		public static T Deserialize<T>(byte[] bytes)
		{
			var span = new ReadOnlySpan<byte>(bytes);
			if (span.Length >= 3 && span[0] == 0xEF && span[1] == 0xBB && span[2] == 0xBF) span = span.Slice(3);
			return System.Text.Json.JsonSerializer.Deserialize<T>(span, Options);
		}

		public static T Deserialize<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json.TrimStart('\uFEFF'), Options);

		public static string ToJsonString<T>(T value) =>
			value == null ? "null" : System.Text.Json.JsonSerializer.Serialize(value, typeof(T) == typeof(object) ? value.GetType() : typeof(T), Options);
	}
}
