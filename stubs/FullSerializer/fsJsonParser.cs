// Stand-in for FullSerializer's fsJsonParser: JSON text to fsData (Int64 for numbers without '.'/exponent, comments allowed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FullSerializer
{
	public class fsJsonParser
	{
		private readonly string _input;
		private int _start;

		private fsJsonParser(string input) { _input = input; }

		public static fsData Parse(string input)
		{
			fsData data;
			Parse(input, out data).AssertSuccess();
			return data;
		}

		public static fsResult Parse(string input, out fsData data)
		{
			data = null;
			if (string.IsNullOrEmpty(input)) return fsResult.Fail("No input");
			var parser = new fsJsonParser(input);
			try
			{
				data = parser.ParseValue();
				return fsResult.Success;
			}
			catch (FormatException e)
			{
				return fsResult.Fail(e.Message);
			}
		}

		private FormatException Error(string message)
		{
			int line = 1, col = 1;
			for (int i = 0; i < _start && i < _input.Length; i++) { if (_input[i] == '\n') { line++; col = 1; } else col++; }
			return new FormatException(message + " at line " + line + ", column " + col);
		}

		private char Current => _start < _input.Length ? _input[_start] : '\0';

		private void SkipSpace()
		{
			while (_start < _input.Length)
			{
				char c = _input[_start];
				if (char.IsWhiteSpace(c) || c == '\uFEFF') _start++;
				else if (c == '/' && _start + 1 < _input.Length && _input[_start + 1] == '/')
					while (_start < _input.Length && _input[_start] != '\n') _start++;
				else if (c == '/' && _start + 1 < _input.Length && _input[_start + 1] == '*')
				{
					int end = _input.IndexOf("*/", _start + 2, StringComparison.Ordinal);
					_start = end < 0 ? _input.Length : end + 2;
				}
				else break;
			}
		}

		private void Expect(char c)
		{
			SkipSpace();
			if (Current != c) throw Error("Expected '" + c + "'");
			_start++;
		}

		private fsData ParseValue()
		{
			SkipSpace();
			char c = Current;
			switch (c)
			{
				case '{': return ParseObject();
				case '[': return ParseArray();
				case '"': return new fsData(ParseString());
				case '\0': throw Error("Unexpected end of input");
			}
			if (TryLiteral("true")) return new fsData(true);
			if (TryLiteral("false")) return new fsData(false);
			if (TryLiteral("null")) return new fsData();
			return ParseNumber();
		}

		private bool TryLiteral(string word)
		{
			if (string.CompareOrdinal(_input, _start, word, 0, word.Length) != 0) return false;
			_start += word.Length;
			return true;
		}

		private fsData ParseNumber()
		{
			int begin = _start;
			while (_start < _input.Length && ",]} \t\r\n/".IndexOf(_input[_start]) < 0) _start++;
			string s = _input.Substring(begin, _start - begin);
			bool isDouble = s.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 || s.Contains("Infinity") || s == "NaN";
			long l;
			if (!isDouble && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new fsData(l);
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new fsData(d);
			_start = begin;
			throw Error("Bad number or unexpected token \"" + s + "\"");
		}

		private string ParseString()
		{
			Expect('"');
			var sb = new StringBuilder();
			while (true)
			{
				if (_start >= _input.Length) throw Error("Unterminated string");
				char c = _input[_start++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (_start >= _input.Length) throw Error("Unterminated string");
				char e = _input[_start++];
				switch (e)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'a': sb.Append('\a'); break;
					case '0': sb.Append('\0'); break;
					case 'u':
						if (_start + 4 > _input.Length) throw Error("Bad \\u escape");
						sb.Append((char)int.Parse(_input.Substring(_start, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						_start += 4;
						break;
					// An unknown escape such as \q reads as the bare letter here, while
					// FullSerializer's parser fails with an invalid escape sequence.
					default: sb.Append(e); break;
				}
			}
		}

		private fsData ParseArray()
		{
			Expect('[');
			var list = new List<fsData>();
			SkipSpace();
			if (Current == ']') { _start++; return new fsData(list); }
			while (true)
			{
				list.Add(ParseValue());
				SkipSpace();
				if (Current == ',') { _start++; SkipSpace(); if (Current == ']') { _start++; break; } continue; }
				Expect(']');
				break;
			}
			return new fsData(list);
		}

		private fsData ParseObject()
		{
			Expect('{');
			var data = fsData.CreateDictionary();
			var dict = data.AsDictionary;
			SkipSpace();
			if (Current == '}') { _start++; return data; }
			while (true)
			{
				SkipSpace();
				string key = ParseString();
				Expect(':');
				dict[key] = ParseValue();
				SkipSpace();
				if (Current == ',') { _start++; SkipSpace(); if (Current == '}') { _start++; break; } continue; }
				Expect('}');
				break;
			}
			return data;
		}
	}
}
