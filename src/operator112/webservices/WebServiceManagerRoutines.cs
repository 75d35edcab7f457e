/*
 * Builds request strings for the game's web lookups (city translations, random places, random
 * districts, city of the day) and fetches them through a chain of fallback servers. Each public
 * coroutine makes a query-string form of the request and, where one exists, a directory-path form
 * too. It then yields FetchServers with defaultUrls. FetchServers walks each server list, trying
 * its first URL and then the rest through TryOtherServers, and stops at the first PASS that passes
 * the optional text check and, for textures, the texture check. Results come back only through the
 * caller's Response object, which each attempt overwrites.
 */
using System.Collections;

using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;

using UnityEngine.Networking;


namespace com.drarezo.operator112.webservices
{
	public class WebServiceManagerRoutines : WebServiceManager
	{
		/// <summary>
		/// Shared output of the coroutines: request is the last UnityWebRequest sent and code is
		/// its outcome. After a failed chain it holds the last attempt, not the first one.
		/// </summary>
		public class Response
		{
			public UnityWebRequest request;
			public WebServiceManager.ResponseCode code;
		}

		/// <summary>
		/// Used as the validateText check. It parses the body as a SuggestionList and accepts it
		/// only when status is OK; malformed JSON or any other exception gives false, so that
		/// server counts as failed.
		/// </summary>
		bool isParsable<T>(string text)
		{
			try
			{
				SuggestionList obj = com.drarezo.utilities.Serializer.ParseJsonFast<SuggestionList>(text);
				return obj.status == ResponseStatus.OK;
			}
			catch(System.Exception)
			{
				return false;
			}
		}

		public IEnumerator TranslateByNameService(string cityName, bool smallCity,  Response response)
		{
			string sysLang = com.drarezo.operator112.utils.Lang.GetSysLang();
			string gameLang = com.drarezo.operator112.utils.Lang.GetGameLang();

			// The bool prints as True or False, and the city name is lowercased. A null name
			// becomes empty through nvl.
			var requestParams = string.Format("Translate?lg={0}&sys={1}&small={2}&q={3}", gameLang, sysLang,
				smallCity,nvl(cityName).ToLower());
			// UrlPathEncode escapes spaces as %20 but leaves ? & = untouched, so the query keeps
			// its structure; a city "New York" ends as q=new%20york.
			requestParams = System.Web.HttpUtility.UrlPathEncode(requestParams);

			// The directory form is used by DIRECTORY servers. For example, a small city with game
			// language pl and system language en gives translate/small/enpl/<name>.json.
			var requestDir   = string.Format("translate/{0}/{1}/{2}.json", smallCity ? "small" : "big", MergeLangs(gameLang, sysLang),
				nvl(cityName).ToLower());
			requestDir = System.Web.HttpUtility.UrlPathEncode(requestDir);

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<SuggestionList>);
		}

		/// <summary>
		/// Joins the two language codes in sorted order, so both orderings map to one file: (pl,
		/// en) and (en, pl) both give enpl. Equal codes give the code twice, for example enen.
		/// string.Compare here is culture-sensitive.
		/// </summary>
		string MergeLangs(string gameLang, string sysLang)
		{
			if (string.Compare(gameLang, sysLang) < 0)
			{
				return (gameLang + sysLang);
			}
			return (sysLang + gameLang);
		}

		public IEnumerator TranslateByLocService(bool smallCity, float lat, float lon, Response response)
		{
			// InvariantCulture keeps the decimal point as '.' whatever the device locale, so lat
			// 52.5 never becomes 52,5 in the URL.
			var requestParams = string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"TranslateLoc?small={0}&lat={1}&lon={2}", smallCity, lat, lon);
			requestParams = requestParams.Replace(" ", "%20").Trim();

			// Coordinate lookups have no directory form, so FetchServers skips every DIRECTORY
			// server list for this request.
			string requestDir = null;

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<SuggestionList>);
		}

		public IEnumerator TranslateByIpService(bool smallCity, Response response)
		{
			string sysLang = com.drarezo.operator112.utils.Lang.GetSysLang();
			string gameLang = com.drarezo.operator112.utils.Lang.GetGameLang();

			var requestParams = string.Format("TranslateLoc?lg={0}&sys={1}&small={2}", gameLang, sysLang, smallCity);
			requestParams = requestParams.Replace(" ", "%20").Trim();

			string requestDir = null;

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<SuggestionList>);
		}

		public IEnumerator RandomSuggestion(bool smallCity,  Response response)
		{
			string sysLang = com.drarezo.operator112.utils.Lang.GetSysLang();
			string gameLang = com.drarezo.operator112.utils.Lang.GetGameLang();
			var requestParams = string.Format("RandomPlace?lg={0}&sys={1}&small={2}", gameLang, sysLang, smallCity);

			string requestDir = null;

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<SuggestionList>);
		}

		public IEnumerator RandomPlace(Response response)
		{
			var requestParams = string.Format("RandomPlaceId");

			string requestDir = null;
			// The answer is a bare osm id, not a suggestion list, so it is not validated as one.
			yield return FetchServers(requestParams, requestDir, response, defaultUrls);
		}

		/// <summary>
		/// Turns null into an empty string so that Format and ToLower never receive null.
		/// </summary>
		static string nvl(string s)
		{
			return s ?? string.Empty;
		}

		public IEnumerator RandomDistrictService(Response response)
		{
			var requestParams = string.Format("Random");

			string requestDir = null;
			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<DistrictsData>);
		}

		public IEnumerator CityOfDayService(Response response)
		{
			// Uses the device's local date, and day and month are not padded: 5 March gives
			// CityOfDay?day=5&mon=3.
			var day = System.DateTime.Today;
			var requestParams = string.Format("CityOfDay?day={0}&mon={1}", day.Day, day.Month);

			string requestDir = null;
			yield return FetchServers(requestParams, requestDir, response, defaultUrls);
		}

		public IEnumerator DistrictsFromIpService(Response response)
		{
			var requestParams = string.Format("IpToDistricts");
			string requestDir = null;

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<DistrictsData>);
		}

		public IEnumerator DistrictsFromLocationService(long osmId, Response response)
		{
			var requestParams = string.Format("LocToDistricts?osmId={0}", osmId);
			// osmId is sent as a query value to PARAMS servers and as a file name to DIRECTORY
			// servers, for example city_districts/123.json.
			var requestDir = string.Format("city_districts/{0}.json", osmId);

			if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
			{
				UnityEngine.Debug.Log("DistrictsFromLocationService requestParams=" + requestParams);
				UnityEngine.Debug.Log("DistrictsFromLocationService requestDir=" + requestDir);
			}

			yield return FetchServers(requestParams, requestDir, response, defaultUrls, false, isParsable<DistrictsData>);
		}

		/// <summary>
		/// Sends any prebuilt request through the same fallback chain without a body check. With
		/// isTexture set, it fetches a texture and applies the texture check.
		/// </summary>
		public IEnumerator CustomRequest(string requestByParams, string requestByDir, Response response,
			bool isTexture = false)
		{
			yield return FetchServers(requestByParams, requestByDir, response, defaultUrls, isTexture);
		}

		/// <summary>
		/// Lists are tried in the order of fetchUrls. With list A (DIRECTORY: a1, a2) and list B
		/// (PARAMS: b1), a request that has no directory form skips A entirely and tries only b1.
		/// If fetchUrls is empty, the coroutine ends with response untouched.
		/// </summary>
		IEnumerator FetchServers(string requestByParams, string requestByDir, Response response,
			System.Collections.Generic.IEnumerable<WebServiceManagerSpec> fetchUrls, bool isTexture = false,
			System.Func<string, bool> validateText = null)
		{
			foreach (var urlList in fetchUrls)
			{
				// urls[0] is this list's primary server; indexing throws if a list holds no URLs.
				string server = urlList.urls[0];
				string pathOrParams;

				pathOrParams = urlList.usage == WebServiceManagerSpecUsage.DIRECTORY
					? requestByDir
					: requestByParams;

				// A null form means this request has no variant for this kind of server, so the
				// whole list, backups included, is skipped.
				if (pathOrParams == null)
				{
					continue;
				}

				var url = string.Format("http://{0}/{1}", server, pathOrParams);
				if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
				{
				}

				yield return TryGetFileAtUrl(url, Config.instance.devConfig.webService.timeout, response, isTexture);

				if (response.code == ResponseCode.PASS)
				{
					// A PASS whose body fails validation counts as an error and falls through to the
					// other servers in the same list.
					if (validateText == null || validateText(response.request.downloadHandler.text))
					{
						// A body that passes validation but fails CheckIfTextureIsOk also falls
						// through to the backups, with code still PASS.
						if (!isTexture || GraphicDownloader.CheckIfTextureIsOk(response))
						{
							if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
							{
							}

							yield break;
						}
					}
					else
					{
						response.code = ResponseCode.ERROR;
					}
				}

				// The validator is passed on here, so a backup server's PASS is checked
				// the same way.
				yield return TryOtherServers(requestByParams, requestByDir, urlList,
					Config.instance.devConfig.webService.timeout, response, isTexture, validateText);
				// Success after the backups also needs the texture check. Otherwise the loop moves
				// on to the next list, with response holding the last failure.
				if (response.code == ResponseCode.PASS)
				{
					if (!isTexture || GraphicDownloader.CheckIfTextureIsOk(response))
					{
						yield break;
					}
				}
			}

			// Reached when every list failed or was skipped; response keeps whatever the last
			// attempt wrote.
			yield return null;
		}

		/// <summary>
		/// Tries urls[1] onward of one list, choosing the path the same way, and stops at the first
		/// PASS that passes validateText. A rejected body is turned into ERROR before the next URL
		/// is tried. A list with a single URL makes no requests here.
		/// </summary>
		IEnumerator TryOtherServers(string requestByParams, string requestByDir, WebServiceManagerSpec addresses,
			int timeOut, Response response, bool isTexture, System.Func<string, bool> validateText = null)
		{
			int i = 1;
			while (i < addresses.urls.Count)
			{
				string usedPath =
					addresses.usage == WebServiceManagerSpecUsage.DIRECTORY ? requestByDir : requestByParams;

				var url = string.Format("http://{0}/{1}", addresses.urls[i], usedPath);
				yield return TryGetFileAtUrl(url, timeOut, response, isTexture);
				if (response.code == ResponseCode.PASS)
				{
					if (validateText == null || validateText(response.request.downloadHandler.text))
					{
						if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
						{
							UnityEngine.Debug.Log(string.Format("Downloaded data from {0}", url));
						}

						yield break;
					}
					response.code = ResponseCode.ERROR;
				}

				i++;
			}
		}

		IEnumerator TryGetFileAtUrl(string url, int timeOut, Response response, bool isTexture)
		{
			// Starts as PASS, so any request without a network or HTTP error counts as a success.
			ResponseCode code = ResponseCode.PASS;
			UnityWebRequest webRequest;
			if (isTexture)
			{
				webRequest = UnityWebRequestTexture.GetTexture(url);
			}
			else
			{
				webRequest = UnityWebRequest.Get(url);
			}

			// UnityWebRequest.timeout is measured in seconds.
			webRequest.timeout = timeOut;
			
			string version = com.drarezo.utilities.build.VersionCloudBuild.VERSION;
			if (string.IsNullOrEmpty(version))
			{
				version = "v0.0-7184";
			}

			// Every request carries the build version in a header. An empty build version is
			// replaced by a fixed fallback string.
			webRequest.SetRequestHeader("op112-version", version);
			
			if (url.Contains("?"))
			{
				url = url + "&op112-version=" + version;
			}
			else
			{
				url = url + "?op112-version=" + version;
			}
			
			yield return webRequest.SendWebRequest();
			// Maps the status of a failed request: 404 and 500 get their own codes, 200 stays
			// PASS, and any other status becomes ERROR.
			if (webRequest.isNetworkError || webRequest.isHttpError)
			{
				if (webRequest.responseCode == 200)
				{
					code = ResponseCode.PASS;
				}
				else if (webRequest.responseCode == 404)
				{
					code = ResponseCode.FILE_NOT_FOUND;
				}
				else if (webRequest.responseCode == 500)
				{
					code = ResponseCode.INTERNAL_SERVER_ERROR;
				}
				else
				{
					code = ResponseCode.ERROR;
				}
			}

			// Both fields are overwritten on every attempt, which is how FetchServers and
			// TryOtherServers read each result.
			response.request = webRequest;
			response.code = code;
		}
	}
}
