/*
 * Plain data classes matching snake_case JSON replies: a token grant with its expiry, a
 * spreadsheet's sheets with id and title, and a range read as rows of strings.
 */
namespace com.drarezo.utilities
{
	public class TokenResponse
	{
		public string access_token;
		public int expires_in;
		public string token_type;
	}

	public class SheetProperties
	{
		public long sheetId;
		public string title;
	}

	public class Sheet
	{
		public SheetProperties properties;
	}

	public class ShreedsheetResponse
	{
		public Sheet[] sheets;
	}

	public class ShreedsheetRangeResponse
	{
		public string range;
		public string majorDimension;
		public string[][] values;
	}
}
