// Stand-in for FullSerializer's fsJsonPrinter: fsData to JSON text, pretty (4-space indent) or compressed, in its format.
using System.Globalization;
using System.IO;
using System.Text;

namespace FullSerializer
{
	public static class fsJsonPrinter
	{
		public static string PrettyJson(fsData data)
		{
			var sb = new StringBuilder();
			using (var writer = new StringWriter(sb, CultureInfo.InvariantCulture)) Build(data, writer, 0, true);
			return sb.ToString();
		}

		public static string CompressedJson(fsData data)
		{
			var sb = new StringBuilder();
			using (var writer = new StringWriter(sb, CultureInfo.InvariantCulture)) Build(data, writer, 0, false);
			return sb.ToString();
		}

		private static void Indent(TextWriter w, int depth)
		{
			for (int i = 0; i < depth; i++) w.Write("    ");
		}

		private static void Build(fsData data, TextWriter w, int depth, bool pretty)
		{
			switch (data.Type)
			{
				case fsDataType.Null: w.Write("null"); break;
				case fsDataType.Boolean: w.Write(data.AsBool ? "true" : "false"); break;
				case fsDataType.Double: w.Write(DoubleToString(data.AsDouble)); break;
				case fsDataType.Int64: w.Write(data.AsInt64.ToString(CultureInfo.InvariantCulture)); break;
				case fsDataType.String: w.Write('"'); w.Write(Escape(data.AsString)); w.Write('"'); break;
				case fsDataType.Object:
					w.Write('{');
					if (pretty) w.WriteLine();
					bool comma = false;
					foreach (var entry in data.AsDictionary)
					{
						if (comma) { w.Write(','); if (pretty) w.WriteLine(); }
						comma = true;
						if (pretty) Indent(w, depth + 1);
						w.Write('"'); w.Write(entry.Key); w.Write(pretty ? "\": " : "\":");
						Build(entry.Value, w, depth + 1, pretty);
					}
					if (pretty) { w.WriteLine(); Indent(w, depth); }
					w.Write('}');
					break;
				case fsDataType.Array:
					if (data.AsList.Count == 0) { w.Write("[]"); break; }
					w.Write('[');
					if (pretty) w.WriteLine();
					for (int i = 0; i < data.AsList.Count; i++)
					{
						if (i > 0) { w.Write(','); if (pretty) w.WriteLine(); }
						if (pretty) Indent(w, depth + 1);
						Build(data.AsList[i], w, depth + 1, pretty);
					}
					if (pretty) { w.WriteLine(); Indent(w, depth); }
					w.Write(']');
					break;
			}
		}

		// Always with a '.' or exponent, so that the number reads back as a double and not as an Int64.
		private static string DoubleToString(double d)
		{
			string s = d.ToString("R", CultureInfo.InvariantCulture);
			if (double.IsInfinity(d) || double.IsNaN(d)) return s;
			if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('e') < 0) s += ".0";
			return s;
		}

		private static string Escape(string str)
		{
			var sb = new StringBuilder(str.Length + 8);
			foreach (char c in str)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\a': sb.Append("\\a"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\0': sb.Append("\\0"); break;
					default:
						if (c > 127) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						else sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}
	}
}
