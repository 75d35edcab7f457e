// Stand-in for SimpleLexer's ILexer: a tokenizer fed with token definitions.
using System.Collections.Generic;

namespace SimpleLexer
{
	public interface ILexer
	{
		void AddDefinition(TokenDefinition tokenDefinition);
		IEnumerable<Token> Tokenize(string source);
	}
}
