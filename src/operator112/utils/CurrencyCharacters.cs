/*
 * Formats in-game money amounts for the player's region. The static constructor loads currency
 * entries from currencies.json under StreamingAssets. SetCurrentSymbol then picks a culture and an
 * optional custom currency into shared static fields, which the getters and formatters read.
 * Before SetCurrentSymbol runs, the culture is null, so formatting uses the thread's current
 * culture and amounts are not converted.
 */
using System;
using System.Globalization;
using System.Linq;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.utils
{
	public static class CurrencyCharacters
	{
		/// <summary>
		/// Fallback used when no culture name matches the ISO code, or when the code has no
		/// currency entry.
		/// </summary>
		private static readonly CultureInfo defaultCultureInfo = CultureInfo.GetCultureInfo("de-DE");
		
		private static CustomCurrencys currencies;
		private static CultureInfo _cultureInfo;
		private static CustomCurrency customCurrency;
		
		static CurrencyCharacters()
		{
			currencies = Serializer.LoadObjectGraph<CustomCurrencys>(Application.streamingAssetsPath + "/CountryCustomization/currencies.json");
		}

		public static CultureInfo GetCurrentCultureInfo()
		{
			return _cultureInfo;
		}

		public static void SetCurrentSymbol(string iso, string region)
		{			
			if (region == "香港 Hong Kong")
			{
				iso = "HK";
			}

			// Takes the first culture whose name ends in "-" plus the code, ignoring case, so "PL"
			// matches "pl-PL".
			_cultureInfo = CultureInfo.GetCultures(CultureTypes.AllCultures)
				.FirstOrDefault(c => c.Name.EndsWith(string.Format("-{0}", iso), StringComparison.OrdinalIgnoreCase)) ?? defaultCultureInfo;

			customCurrency = currencies.currencies.FirstOrDefault(c => c.iso.Equals(iso, StringComparison.OrdinalIgnoreCase));

			if (customCurrency != null)
			{
				// A new CultureInfo is a writable copy; cultures from GetCultureInfo are
				// read-only, and setting NumberFormat on them throws.
				var cust = new CultureInfo(_cultureInfo.Name);
				cust.NumberFormat.CurrencySymbol = customCurrency.symbol;
				// With a suffix, separators are emptied, so 1234567 formats with no grouping
				// marks.
				if (!string.IsNullOrEmpty(customCurrency.suffix))
				{
					cust.NumberFormat.CurrencyDecimalSeparator = string.Empty;
					cust.NumberFormat.CurrencyGroupSeparator = string.Empty;
					cust.NumberFormat.NumberDecimalSeparator = string.Empty;
					cust.NumberFormat.NumberGroupSeparator = string.Empty;
				}
				_cultureInfo = cust;
			}
			else
			{
				_cultureInfo = defaultCultureInfo;
			}
			ChangeNegativeNumberPattern(_cultureInfo);

			Debug.LogFormat("Culture info by iso: {0}", _cultureInfo.Name);
			Debug.LogFormat("Culture info sign: {0}", _cultureInfo.NumberFormat.CurrencySymbol);
		}

        /// <summary>
        /// Swaps bracketed negative currency patterns for leading-minus ones: 0 "($n)" becomes 1
        /// "-$n", 4 "(n$)" and 15 "(n $)" become 5 "-n$", and 14 "($ n)" becomes 9 "-$ n". Other
        /// patterns stay as they are, and the NumberFormat must be writable.
        /// </summary>
        public static void ChangeNegativeNumberPattern(CultureInfo cultureInfo)
        {
            if (cultureInfo.NumberFormat.CurrencyNegativePattern == 0)
			{
				cultureInfo.NumberFormat.CurrencyNegativePattern = 1;
			}
			else if (cultureInfo.NumberFormat.CurrencyNegativePattern == 4)
			{
				cultureInfo.NumberFormat.CurrencyNegativePattern = 5;
			}
			else if (cultureInfo.NumberFormat.CurrencyNegativePattern == 14)
			{
				cultureInfo.NumberFormat.CurrencyNegativePattern = 9;
			}
			else if (cultureInfo.NumberFormat.CurrencyNegativePattern == 15)
			{
				cultureInfo.NumberFormat.CurrencyNegativePattern = 5;
			}
        }

		public static string GetFormattedAmount(int amount)
		{
			amount = ConvertCurrency(amount);
			return customCurrency == null || string.IsNullOrEmpty(customCurrency.suffix) ? amount.ToString("C0", _cultureInfo) : string.Format("{0}{1}", amount.ToString("C0", _cultureInfo), customCurrency.suffix);
		}

		public static string GetFormattedAmountWithSpace(int amount)
		{
			return string.Format(" {0}", GetFormattedAmount(amount));
		}

		/// <summary>
		/// Multiplies by defaultCourse, then divides by the entry's course, except for "pl", which
		/// skips the division. A zero course returns the amount unchanged. Example: 1000 × 0.25 =
		/// 250, ÷ 0.5 = 500, then 50 for any non-null suffix, since only a null suffix skips the
		/// divide by 10.
		/// </summary>
		private static int ConvertCurrency(int amount)
		{
			if (customCurrency == null)
			{
				return amount;
			}
			if (customCurrency.course == 0)
			{
				return amount;
			}

			var amountInIEuro = amount * currencies.defaultCourse;
			var newValue = customCurrency.iso.Equals("pl", StringComparison.OrdinalIgnoreCase)
					? Mathf.RoundToInt(amountInIEuro)
					: Mathf.RoundToInt(amountInIEuro / customCurrency.course);

			return customCurrency.suffix == null ? newValue : (int)(newValue / 10);
		}

		class CustomCurrencys
		{
			public string defaultSymbol;
			public string defaultFormat;
			public float defaultCourse;
			public CustomCurrency[] currencies;
		}

		class CustomCurrency
		{
			public string iso;
			public string symbol;
			public string format;
			public float course;
			public string suffix;
		}
	}
}
