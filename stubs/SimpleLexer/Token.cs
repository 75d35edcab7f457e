// Stand-in for SimpleLexer's Token: type, matched text and position in the source.
namespace SimpleLexer
{
	public class Token
	{
		public readonly string Type;
		public readonly string Value;
		public readonly int Position;

		public Token(string type, string value, int position)
		{
			Type = type;
			Value = value;
			Position = position;
		}

		public override string ToString() => Type + " '" + Value + "' at " + Position;
	}
}
