namespace com.drarezo.utilities.crypto
{
	/// <summary>
	/// CRC-32 as in zip and PNG (reflected polynomial 0xEDB88320, start and final xor 0xFFFFFFFF).
	/// </summary>
	public static class Crc32
	{
		private static readonly uint[] table = CreateTable();

		private static uint[] CreateTable()
		{
			var result = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				result[n] = c;
			}
			return result;
		}

		/// <summary>
		/// The CRC-32 of the bytes with every zero byte left out, so padding with zeros does not
		/// change the sum.
		/// </summary>
		public static uint CountCrcNoZeros(byte[] bytes)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in bytes)
			{
				if (b == 0)
				{
					continue;
				}
				crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
