/*
 * Reads the current Windows user's nation through kernel32 and returns its two-letter ISO code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace com.drarezo.utilities
{
	public static class RegionAndLanguageHelper
	{
		private enum GeoClass
		{
			Nation = 16,
			Region = 14 
		}
		private const int GEO_FRIENDLYNAME = 8;
		private const int GEO_ISO2 = 4;

		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern int GetUserGeoID (GeoClass geoClass);

		[DllImport("kernel32.dll")]
		private static extern int GetUserDefaultLCID();

		[DllImport("kernel32.dll")]
		static extern int GetGeoInfo(int geoid, int geoType, StringBuilder lpGeoData, int cchData, int langid);

		public static string GetMachineCurrentLocationISO()
		{
			// The Nation class asks for the user's country-level location rather than a region.
			int geoid = GetUserGeoID(GeoClass.Nation);
			int lcid = GetUserDefaultLCID();
			StringBuilder stringBuilder = new StringBuilder(100);
			// GEO_ISO2 requests the two-letter code. The user's default locale ID is passed as the
			// language, and the builder's capacity of 100 is given as the buffer size.
			GetGeoInfo(geoid, GEO_ISO2, stringBuilder, stringBuilder.Capacity, lcid);
			return stringBuilder.ToString().Trim();
		}
	}
}
