namespace com.drarezo.utilities.crypto
{
	public static class Rot13
	{
		/// <summary>
		/// Turns each Latin letter 13 places on, keeping its case; other characters stay. Applying it
		/// twice gives the input back.
		/// </summary>
		public static string Transform(string value)
		{
			if (value == null)
			{
				return null;
			}
			char[] chars = value.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				char c = chars[i];
				if (c >= 'a' && c <= 'z')
				{
					chars[i] = (char)('a' + (c - 'a' + 13) % 26);
				}
				else if (c >= 'A' && c <= 'Z')
				{
					chars[i] = (char)('A' + (c - 'A' + 13) % 26);
				}
			}
			return new string(chars);
		}
	}
}
