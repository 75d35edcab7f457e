// Stand-in for FullSerializer's fsData: one JSON value (null, bool, double, Int64, string, list or dictionary).
using System;
using System.Collections.Generic;

namespace FullSerializer
{
	public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

	/// <summary>
	/// Equality is by reference here, while FullSerializer's fsData overrides Equals and == to
	/// compare contents.
	/// </summary>
	public sealed class fsData
	{
		private object _value;

		public fsData() { }
		public fsData(bool boolean) { _value = boolean; }
		public fsData(double f) { _value = f; }
		public fsData(long i) { _value = i; }
		public fsData(string str) { _value = str; }
		public fsData(Dictionary<string, fsData> dict) { _value = dict; }
		public fsData(List<fsData> list) { _value = list; }

		/// <summary>
		/// Keys here are always case-sensitive, while FullSerializer uses OrdinalIgnoreCase when
		/// fsGlobalConfig.IsCaseSensitive is false.
		/// </summary>
		public static fsData CreateDictionary() => new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal));
		public static fsData CreateList() => new fsData(new List<fsData>());

		public fsDataType Type => _value switch
		{
			null => fsDataType.Null,
			bool => fsDataType.Boolean,
			double => fsDataType.Double,
			long => fsDataType.Int64,
			string => fsDataType.String,
			List<fsData> => fsDataType.Array,
			_ => fsDataType.Object,
		};

		public bool IsNull => _value == null;
		public bool IsBool => _value is bool;
		public bool IsDouble => _value is double;
		public bool IsInt64 => _value is long;
		public bool IsString => _value is string;
		public bool IsList => _value is List<fsData>;
		public bool IsDictionary => _value is Dictionary<string, fsData>;

		public bool AsBool => Cast<bool>();
		public double AsDouble => Cast<double>();
		public long AsInt64 => Cast<long>();
		public string AsString => Cast<string>();
		public List<fsData> AsList => Cast<List<fsData>>();
		public Dictionary<string, fsData> AsDictionary => Cast<Dictionary<string, fsData>>();

		private T Cast<T>()
		{
			if (_value is T t) return t;
			throw new InvalidCastException("Unable to cast <" + this + "> (with type = " + Type + ") to type " + typeof(T));
		}

		// Turns this value into {"$content": <old value>} in place, as FullSerializer does before adding metadata.
		internal void BecomeWrapped()
		{
			if (IsDictionary) return;
			var old = new fsData { _value = _value };
			_value = new Dictionary<string, fsData>(StringComparer.Ordinal) { ["$content"] = old };
		}

		public override string ToString() => fsJsonPrinter.CompressedJson(this);
	}
}
