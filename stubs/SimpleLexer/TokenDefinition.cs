// Stand-in for SimpleLexer's TokenDefinition: a token type and the regex that recognises it.
using System.Text.RegularExpressions;

namespace SimpleLexer
{
	public class TokenDefinition
	{
		public readonly string Type;
		public readonly Regex Regex;
		internal readonly Regex Anchored;

		public TokenDefinition(string type, Regex regex)
		{
			Type = type;
			Regex = regex;
			Anchored = new Regex(@"\G(?:" + regex + ")", regex.Options);
		}
	}
}
