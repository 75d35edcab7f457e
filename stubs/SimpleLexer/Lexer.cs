// Stand-in for SimpleLexer's Lexer: at each position the first definition that matches there wins; ends with "(end)".
using System;
using System.Collections.Generic;

namespace SimpleLexer
{
	public class Lexer : ILexer
	{
		readonly List<TokenDefinition> definitions = new List<TokenDefinition>();

		public void AddDefinition(TokenDefinition tokenDefinition) => definitions.Add(tokenDefinition);

		public IEnumerable<Token> Tokenize(string source)
		{
			source = source ?? "";
			int index = 0;
			while (index < source.Length)
			{
				TokenDefinition matched = null;
				int length = 0;
				foreach (var definition in definitions)
				{
					var match = definition.Anchored.Match(source, index);
					if (match.Success && match.Length > 0)
					{
						matched = definition;
						length = match.Length;
						break;
					}
				}
				if (matched == null)
					throw new Exception(string.Format("Unrecognized symbol '{0}' at index {1} in \"{2}\"", source[index], index, source));
				yield return new Token(matched.Type, source.Substring(index, length), index);
				index += length;
			}
			yield return new Token("(end)", null, index);
		}
	}
}
