/*
 * Works out language codes for the game. GetDefaultLanguage tries the Steam UI language first. If
 * Steam is not initialized or its language has no mapping, it falls back to the operating-system
 * language mapped to a code such as pl-PL, with en-US as the last resort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.utils
{
	public class Lang {

		public static string GetSysLang()
		{
			SystemLanguage currentLanguage = Application.systemLanguage;
			
			if(currentLanguage == SystemLanguage.SerboCroatian)
			{
				return "sh";
			}
			if(currentLanguage == SystemLanguage.ChineseSimplified || currentLanguage == SystemLanguage.ChineseTraditional)
			{
				return "zh";
			}

			// Get an enumeration of all .NET cultures available on your system.
			var cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
			// Find the matching language and return its ISO code.
			IEnumerable<System.Globalization.CultureInfo> matchedCultures = cultures.Where(x => x.EnglishName.Equals(currentLanguage.ToString()));
			// Matches the SystemLanguage name against each culture's English name, e.g. German
			// matches the culture named German and yields de.
			if(matchedCultures != null && matchedCultures.Count() > 0) {
				return matchedCultures.First().TwoLetterISOLanguageName;
			}
			Debug.Log("DEFAULT");
			// Reached when no culture's English name equals the SystemLanguage name.
			return "en";
		}

		public static string GetGameLang()
		{
			// Takes the first two characters, e.g. pl-PL gives pl; a preference shorter than two
			// characters throws.
			return Config.instance.playerConfig.preferredLanguage.Substring(0,2); 
		}

		public static string GetDefaultLanguage()
		{
			string language = GetSteamLanguage();
			if(string.IsNullOrEmpty(language)) {
				language = SysLangToIsoCode(Lang.GetSysLang());
			}
			return language;
		}

		/**
		Steam doesn't provide users language detection, but has a function to get current ui language.
		This functions converts steam language to iso code. 
		*/
		public static string GetSteamLanguage() {
			if (SteamManager.Initialized) {
				return SteamLangToIsoCode(Steamworks.SteamUtils.GetSteamUILanguage());
			}
			return null;
		}

		public static string SteamLangToIsoCode(string steamLang) {
			if(steamLang != null) {
				switch (steamLang) {
					case "german":
						return "de-DE";
					case "english":
						return "en-US";
					case "french":
						return "fr-FR";
					case "spanish": 
					case "latam":
						return "es-ES";
					case "koreana":
						return "ko-KO";
					case "polish":
						return "pl-PL";
					case "russian":
						return "ru-RU";
					case "schinese":
					case "tchinese":
						return "zh-CN";
				}
			}
			
			// Unlisted Steam languages and null input return null, which makes GetDefaultLanguage
			// fall back to the system language.
			return null;
		}

		private static string SysLangToIsoCode(string isoCode)
		{
			if(isoCode != null) {
				switch (isoCode) { 
					case "de":
						return "de-DE";
					case "en":
						return "en-US";
					case "es":
						return "es-ES";
					case "pl":
						return "pl-PL";
					case "ru":
						return "ru-RU";
					case "zh":
						return "zh-CN";
					case "fr":
						return "fr-FR";
					case "ko":
						return "ko-KO";
				}
			}
			// Codes without a case, such as sh from GetSysLang, end up as en-US.
			return "en-US"; 
		}
	}
}
