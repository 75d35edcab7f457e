/*
 * Drives the play menu's city search panel. The player finds a place by typed name, by IP, by a
 * click on the globe or at random, picks one of the listed suggestions, and that place's districts
 * data is loaded and handed to the play menu. Web requests are coroutines started through
 * RunQuery, which first stops the query it started before. TranslateResponse turns search results
 * into suggestion tags; picking one goes through GetDistrictsDataSuggestion, which tries the
 * on-disk districts cache before GetDistrictsData downloads, caches and shows the data. Cached
 * districts and chosen suggestions are JSON files named by OSM id and maps version, and
 * LoadSuggestions reads the suggestion files back when the panel opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static com.drarezo.operator112.gamelogic.SavesData;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.earth;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.worldmaker;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class PlayMenuPanelSearch : PlayMenuPanel
    {
        #region Suggestion properties

        /// <summary>
        /// Subfolder of Application.persistentDataPath that holds one JSON file per chosen
        /// suggestion, named "{osmId}_v{MAPS_VERSION}.json".
        /// </summary>
        public const string SUGGESTIONS_DIRECTORY = "/CitySuggestions";
        /// <summary>
        /// Static OSM id of the place last chosen from a suggestion or produced by the random place
        /// search; ShowDistrictsData sets it back to null.
        /// </summary>
        public static long? freeGameCitySugestionOsmId;

        #endregion

        /// <summary>
        /// Subfolder of Application.persistentDataPath that holds downloaded districts data, one
        /// file per OSM id and maps version, read by both cache loaders.
        /// </summary>
        public const string DISTRICTS_DIRECTORY = "/DistrictsData";

        private WebServiceManagerRoutines webServiceManager = new WebServiceManagerRoutines();

        [SerializeField]
        private TMP_InputField searchInput;

        [SerializeField]
        private Toggle smallCity;

        [SerializeField]
        private GameObject suggestionPanel;

        [SerializeField]
        private GameObject suggestionContent;

        [Header("Suggestion Label")]
        [SerializeField]
        private GameObject suggestionTag;

        [Header("Buttons")]
        [SerializeField]
        private Button searchBtn;

        [SerializeField]
        private Button searchByLoc;

        [SerializeField]
        private Button randomBtn;

        [Header("Loading Bars")]
        [SerializeField]
        private GameObject searchingBar;

        [SerializeField]
        private GameObject downloadingBar;

        [SerializeField]
        private GameObject errorBar;

        [SerializeField]
        private GameObject notFoundBar;

        [SerializeField]
        private GameObject toSmallBar;

        [Header("Globe")]
        [SerializeField]
        private GlobeClicker globeClicker;

        [SerializeField]
        private EarthZoomBlocker zoomBlocker;

        /// <summary>
        /// Suggestion the player picked, set in GetDistrictsDataSuggestion before any loading
        /// starts. GetDistrictsData and the cache loader use it to override the city name.
        /// SaveToCache and SaveCitySuggestion build their file names from its osmId. ResetPanel and
        /// ShowDistrictsData clear it.
        /// </summary>
        CitySuggestion chosenSuggestion;

        /// <summary>
        /// Enumerator last passed to RunQuery, kept so the next RunQuery call can stop it.
        /// </summary>
        IEnumerator runningQuery;

        /// <summary>
        /// Place found by the random search. While it is set, LoadSuggestions shows only this place
        /// instead of the cached suggestions; Back clears it.
        /// </summary>
        DistrictsData randomizedPlace;

        #region Unity Methods

        public void Awake()
        {
            // Subscribed once for the life of the component; GlobeClickedLatLon itself drops
            // clicks that arrive while another panel is current.
            globeClicker.OnClickLatLon += GlobeClickedLatLon;
        }

        #endregion

        #region Panel Methods

        public override void Init(PlayMenu playMenu)
        {
            base.Init(playMenu);

            // Addresses are initialized before SuggestCityToPlayer, because that call may start
            // the IP lookup at once.
            webServiceManager.InitializeAddresses();
            SuggestCityToPlayer();

            AssignButtons();
            // Both folders must exist: DirectoryInfo.GetFiles in LoadSuggestions throws on a
            // missing folder, and the cache writers would fail and only log a warning.
            if (!Directory.Exists(Application.persistentDataPath + SUGGESTIONS_DIRECTORY))
            {
                Directory.CreateDirectory(Application.persistentDataPath + SUGGESTIONS_DIRECTORY);
            }

            if (!Directory.Exists(Application.persistentDataPath + DISTRICTS_DIRECTORY))
            {
                Directory.CreateDirectory(Application.persistentDataPath + DISTRICTS_DIRECTORY);
            }

            zoomBlocker.Init(globeClicker);
        }

        public override void Activate(PlayMenuPanel openedBy)
        {
            base.Activate(openedBy);

            this.playMenu.CenterOnEarth();
            this.playMenu.CenterOnScreen();

            // Focuses the text field so the player can type at once; globe clicks are accepted
            // only while this panel is active.
            searchInput.ActivateInputField();
            globeClicker.AcceptsClicks = true;
            LoadSuggestions();
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Turns globe clicks off and resets the clicker so a click made on this panel has no
            // effect after it closes.
            globeClicker.AcceptsClicks = false;
            globeClicker.ResetClicker();
        }

        private void LoadSuggestions()
        {
            // A pending random place takes precedence over the file cache, so the player still
            // sees it after leaving for another panel and coming back.
            if (randomizedPlace != null)
            {
                suggestionContent.transform.RemoveAllChildren();

                CitySuggestionTag suggestionLabel =
                    Instantiate(suggestionTag, suggestionContent.transform).GetComponent<CitySuggestionTag>();
                suggestionLabel.Init(this, randomizedPlace);
                return;
            }

            var suggestions = new DirectoryInfo(Application.persistentDataPath + SUGGESTIONS_DIRECTORY);
            // Only files for the current maps version match, newest write first. For example, with
            // files for two cities, the one saved last becomes the first tag.
            var suggestionsFiles = suggestions.GetFiles(string.Format("*_v{0}.json", Vars.MAPS_VERSION)).OrderByDescending(f => f.LastWriteTime);
            var suggestionsList = new List<CitySuggestion>();

            foreach (FileInfo file in suggestionsFiles)
            {
                // A corrupt or unreadable file is logged and skipped, so one bad file does not
                // hide the others.
                try
                {
                    CitySuggestion loadedSuggestions = Serializer.ParseJsonFast<CitySuggestion>(File.ReadAllBytes(file.ToString()));
                    suggestionsList.Add(loadedSuggestions);
                }
                catch (Exception e)
                {
                    Debug.Log($"Error during loading city suggestion file: {file} - {e.Message}");
                }
            }

            // With no readable files, the panel's state and content are left as they were.
            if (suggestionsList.Count > 0)
            {
                TranslateResponse(suggestionsList.ToArray(), true);
            }
        }

        #endregion

        public void Submit()
        {
            // Runs the search only if the input manager's "Submit" button is held in the frame
            // this is called.
            if (Input.GetButton("Submit"))
            {
                SearchByName();
            }
        }

        public void ShowOnEarth(float lat, float lon)
        {
            playMenu.ShowOnEarth(lat, lon);
        }

        public void EarthIdle()
        {
            playMenu.Earth.SetIdleState();
        }

        /// <summary>
        /// Hides the suggestion list and all five status bars, then shows the one that matches the
        /// state, so at most one is visible. NONE leaves everything hidden.
        /// </summary>
        private void SetCurrentState(CurrentState state)
        {
            suggestionPanel.SetActive(false);
            searchingBar.SetActive(false);
            downloadingBar.SetActive(false);
            errorBar.SetActive(false);
            notFoundBar.SetActive(false);
            toSmallBar.SetActive(false);

            switch (state)
            {
                case CurrentState.DOWNLOADING:
                    downloadingBar.SetActive(true);
                    break;

                case CurrentState.ERROR:
                    errorBar.SetActive(true);
                    break;

                case CurrentState.SEARCHING:
                    searchingBar.SetActive(true);
                    break;

                case CurrentState.SUGGESTIONS:
                    suggestionPanel.SetActive(true);
                    break;

                case CurrentState.NOT_FOUND:
                    notFoundBar.SetActive(true);
                    break;

                case CurrentState.TO_SMALL:
                    toSmallBar.SetActive(true);
                    break;
            }
        }

        private void AssignButtons()
        {
            ButtonAssignment.Assign(searchBtn, SearchByName);
            ButtonAssignment.Assign(searchByLoc, GetDistrictsDataByLocation);
            ButtonAssignment.Assign(randomBtn, SearchRandomPlace);
        }

        public override void Back()
        {
            base.Back();

            // Clearing the random place here makes the next LoadSuggestions fall back to the
            // suggestion files.
            randomizedPlace = null;
            ResetPanel();
        }

        private void ResetPanel()
        {
            SetCurrentState(CurrentState.NONE);

            suggestionContent.transform.RemoveAllChildren();
            searchInput.text = string.Empty;
            smallCity.isOn = false;
            chosenSuggestion = null;
            // Stops every coroutine on this component, including the suggested-city request and
            // any running search or download.
            this.StopAllCoroutines();
        }

        private void RunQuery(IEnumerator query)
        {
            // Stopping the earlier query keeps an older, slower response from replacing the
            // results of the newer request.
            if (runningQuery != null)
            {
                StopCoroutine(runningQuery);
                runningQuery = null;
            }

            StartCoroutine(query);
            runningQuery = query;
        }

        public void SearchByName()
        {
            string cityName = searchInput.text;

            // An empty field starts no request and leaves the current state shown.
            if (string.IsNullOrEmpty(cityName))
            {
                return;
            }

            // Each search entry point wraps its web service call in the same shape, so Search can
            // time, parse and display any of them the same way. The bool tells the service whether
            // to include small cities.
            Func<bool, WebServiceManagerRoutines.Response, IEnumerator> translateMethod = (searchCitySize, results) => webServiceManager.TranslateByNameService(cityName, searchCitySize, results);

            RunQuery(Search(translateMethod, "translateName"));
        }

        public void SearchByIp()
        {
            Func<bool, WebServiceManagerRoutines.Response, IEnumerator> translateMethod = (searchCitySize, results) =>webServiceManager.TranslateByIpService(searchCitySize, results);
            RunQuery(Search(translateMethod, "translateIp"));
        }

        public void SearchByLatLon(float lat, float lon)
        {
            Func<bool, WebServiceManagerRoutines.Response, IEnumerator> translateMethod = (searchCitySize, results) => webServiceManager.TranslateByLocService(searchCitySize, lat, lon, results);
            RunQuery(Search(translateMethod, "translateLatLon"));
        }

        public void GenerateRandomPlace()
        {
            Func<bool, WebServiceManagerRoutines.Response, IEnumerator> translateMethod = (searchCitySize, results) => webServiceManager.RandomSuggestion(searchCitySize, results);
            RunQuery(Search(translateMethod, "randomSuggestion"));
        }

        public void SearchRandomPlace()
        {
            RunQuery(FindRandomPlace());
        }

        /// <summary>
        /// The small-city toggle is read once before the request, so flipping it while waiting
        /// changes neither the request nor the timing label. Any exception in parsing or checking,
        /// including a missing request or downloaded text, ends in the ERROR state.
        /// </summary>
        private IEnumerator Search(Func<bool, WebServiceManagerRoutines.Response, IEnumerator> searchMethod, string analyticTag)
        {
            var searchSmallCities = smallCity.isOn;
            long msStart = (long)(Time.realtimeSinceStartup * 1000);
            var result = new WebServiceManagerRoutines.Response();
            SetCurrentState(CurrentState.SEARCHING);
            yield return searchMethod(searchSmallCities, result);
            long msElapsed = (long)(Time.realtimeSinceStartup * 1000) - msStart;
            if (searchSmallCities)
            {
                // The elapsed milliseconds multiplied by 1000 are logged, tagged by search kind
                // and by whether small cities were included.
                GameStateManager.instance.GaV4.LogTiming("ClientRequests", msElapsed * 1000, analyticTag, "withSmallCities");
            }
            else
            {
                GameStateManager.instance.GaV4.LogTiming("ClientRequests", msElapsed * 1000, analyticTag,"withoutSmallCities");
            }

            try
            {
                SuggestionList suggestionResult = Serializer.ParseJsonFast<SuggestionList>(result.request.downloadHandler.text);

                if (suggestionResult.status == ResponseStatus.NOT_FOUND)
                {
                    SetCurrentState(CurrentState.NOT_FOUND);
                }
                else if(suggestionResult.status != 0 || suggestionResult.cities.IsNullOrEmpty())
                {
                    throw new Exception();
                }
                else
                {
                    TranslateResponse(suggestionResult.cities);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Translate service failed" + e.StackTrace);
                SetCurrentState(CurrentState.ERROR);
            }
        }

        private IEnumerator FindRandomPlace()
        {
            // Two-step search: first a request that returns only an OSM id, then a districts
            // request for that id, whose result becomes the single random suggestion.
            SetCurrentState(CurrentState.SEARCHING);

            var result = new WebServiceManagerRoutines.Response();

            yield return webServiceManager.RandomPlace(result);

            try
            {
                string content = result.request.downloadHandler.text.Replace("\\", string.Empty).Replace("\"", string.Empty);//Parsing with this API returns osmId with quotes
                // For example, a body of "\"12345\"" becomes 12345 after the backslashes and
                // quotes are stripped. A body that still does not parse as a long falls back to
                // the random suggestion search through Search.
                if (long.TryParse(content, out long osmID))
                {
                    freeGameCitySugestionOsmId = osmID;
                    WebServiceManagerRoutines.Response result1 = new WebServiceManagerRoutines.Response();
                    var routineDistrict = webServiceManager.DistrictsFromLocationService(osmID, result1);
                    // Replaces this coroutine as the running query; GetSuggestionFromDistrictsData
                    // may start FindRandomPlace again when the place is too small.
                    RunQuery(GetSuggestionFromDistrictsData(routineDistrict, result1, "RandomPlace"));
                }
                else
                {
                    GenerateRandomPlace();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Random place service failed" + e.StackTrace);
                SetCurrentState(CurrentState.ERROR);
            }
        }

        private void TranslateResponse(CitySuggestion[] citySuggestions, bool fromCache = false)
        {
            suggestionContent.transform.RemoveAllChildren();
            // The old tags are cleared and the list is shown before any tags are added, so an
            // empty filtered result shows an empty list.
            SetCurrentState(CurrentState.SUGGESTIONS);

            IEnumerable<CitySuggestion> preferredLanguages;

            if (fromCache)
            {
                //Cached results doesn't have langScore and population, don't need to sort
                preferredLanguages = citySuggestions;
            }
            else
            {
                // Keeps only the suggestions that share the lowest langScore. For example, scores
                // 0, 0 and 2 keep the first two. The minimum is recomputed for each suggestion,
                // which makes the filter quadratic in the list length.
                preferredLanguages = citySuggestions.Where(s => s.langScore == citySuggestions.Select(cs => cs.langScore).Min());

                //sort from closes suggestion to player current possition
                if (Config.instance.playerConfig.lat < 1000f && Config.instance.playerConfig.lon < 1000f)
                {
                    // Sorts by squared difference in degrees, not by true distance. With the
                    // player at (50, 20), a city at (51, 20) scores 1 and one at (50, 23) scores
                    // 9, so the first comes first. If either coordinate is 1000 or more, the
                    // server order is kept.
                    preferredLanguages = preferredLanguages
                        .OrderBy(x => Mathf.Pow(Config.instance.playerConfig.lat - x.lat, 2) + Mathf.Pow(Config.instance.playerConfig.lon - x.lon, 2));
                }
            }

            foreach (CitySuggestion suggestion in preferredLanguages)
            {
                CitySuggestionTag suggestionLabel =
                    Instantiate(suggestionTag, suggestionContent.transform).GetComponent<CitySuggestionTag>();
                suggestionLabel.Init(this, suggestion, fromCache);
            }
        }

        /// <summary>
        /// Bound to the location button; it starts the IP-based suggestion search rather than
        /// loading districts directly.
        /// </summary>
        public void GetDistrictsDataByLocation()
        {
            SearchByIp();
        }

        /// <summary>
        /// Loads districts straight from the IP lookup with no suggestion chosen, so
        /// chosenSuggestion is whatever an earlier choice left in place.
        /// </summary>
        public void GetDistrictsDataByIp()
        {
            var result = new WebServiceManagerRoutines.Response();
            var routine = webServiceManager.DistrictsFromIpService(result);
            RunQuery(GetDistrictsData(routine, result, "IpToDistricts"));
        }

        public void GetDistrictsDataSuggestion(CitySuggestion chosenSuggestion)
        {
            // The field is set before loading, because both the cache path and the download path
            // read it later to name the city and the cache files.
            this.chosenSuggestion = chosenSuggestion;
            var osmId = chosenSuggestion.osmId;
            freeGameCitySugestionOsmId = osmId;

            // With the developer skipCache flag set, the cache is never read. Otherwise the
            // download runs only when no valid cached file exists for this OSM id.
            if (Config.instance.devConfig.webService.skipCache || !LoadDistrictsDataFromCache(osmId, chosenSuggestion))
            {
                var result = new WebServiceManagerRoutines.Response();
                var routine = webServiceManager.DistrictsFromLocationService(osmId, result);
                RunQuery(GetDistrictsData(routine, result, "LocToDistricts"));
            }
        }

        public void ShowDistrictsData(DistrictsData districtsData)
        {
            // Clears the chosen suggestion and the static OSM id before showing districts that
            // came from outside this search flow.
            chosenSuggestion = null;
            freeGameCitySugestionOsmId = null;
            playMenu.CampaignPlay = false;
            playMenu.ShowDistricts(districtsData);
        }

        /// <summary>
        /// Shows the downloading bar while the request runs, then the suggestion list, and logs the
        /// timing under the given label. Checks run in order: NOT_FOUND, then too few roads, then
        /// any other non-OK status. For example, an error status with no qualifying areas shows the
        /// too-small bar rather than the error bar.
        /// </summary>
        private IEnumerator GetDistrictsData(IEnumerator webserviceCoroutine , WebServiceManagerRoutines.Response response, string label)
        {
            long msStart = (long)(Time.realtimeSinceStartup * 1000);
            SetCurrentState(CurrentState.DOWNLOADING);
            yield return webserviceCoroutine;
            SetCurrentState(CurrentState.SUGGESTIONS);
            long msElapsed = (long)(Time.realtimeSinceStartup * 1000) - msStart;
            GameStateManager.instance.GaV4.LogTiming("ClientRequests", msElapsed * 1000, label, "");

            try
            {
                var result = Serializer.ParseJsonFast<DistrictsData>(response.request.downloadHandler.text);

                if (result.status == ResponseStatus.NOT_FOUND)
                {
                    SetCurrentState(CurrentState.NOT_FOUND);
                    yield break;
                }

                // At least one area must have more roads than the configured starting minimum.
                // With a minimum of 10, areas with 4 and 10 roads alone give TO_SMALL.
                if (result.areas.Where(d => d.roads > Config.instance.devConfig.game.careerPointsConfig.startingDistrictsMinRoads).Count() == 0)
                {
                    SetCurrentState(CurrentState.TO_SMALL);
                    yield break;
                }

                if (result.status != ResponseStatus.OK)
                {
                    throw new Exception(string.Format("District data status was not OK (status = {0})", result.status));
                }

                if (chosenSuggestion != null)
                {
                    // The same name override is applied when districts are read from the cache, so
                    // both paths show the name in the player's languages.
                    result.name = CitySuggestionTag.GetCityName(chosenSuggestion, new[] { Lang.GetSysLang(), Lang.GetGameLang() }); //If player translated city this will override cities name
                }

                if (result.fake)
                {
                    result.areas[0].Name = chosenSuggestion.name;
                }

                playMenu.CampaignPlay = false;
                // The data is written to disk before it is shown, so picking the same place later
                // is answered from the cache.
                SaveToCache(result);
                playMenu.ShowDistricts(result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogWarningFormat("{0} service failed: {1}", label, e.Message);
                SetCurrentState(CurrentState.ERROR);
            }
        }

        /// <summary>
        /// Same download, timing and checks as GetDistrictsData, except that a usable place is
        /// stored as randomizedPlace and shown as one suggestion tag instead of being opened.
        /// </summary>
        private IEnumerator GetSuggestionFromDistrictsData(IEnumerator webserviceCoroutine, WebServiceManagerRoutines.Response response, string label)
        {
            long msStart = (long)(Time.realtimeSinceStartup * 1000);
            SetCurrentState(CurrentState.DOWNLOADING);
            yield return webserviceCoroutine;
            SetCurrentState(CurrentState.SUGGESTIONS);
            long msElapsed = (long)(Time.realtimeSinceStartup * 1000) - msStart;
            GameStateManager.instance.GaV4.LogTiming("ClientRequests", msElapsed * 1000, label, "");

            try
            {
                var result = Serializer.ParseJsonFast<DistrictsData>(response.request.downloadHandler.text);

                if (result.status == ResponseStatus.NOT_FOUND)
                {
                    SetCurrentState(CurrentState.NOT_FOUND);
                    yield break;
                }

                // Too small a place does not produce an error here, unlike GetDistrictsData. It
                // starts a new random place search, which makes a fresh request for another place.
                if (result.areas.Where(d => d.roads > Config.instance.devConfig.game.careerPointsConfig.startingDistrictsMinRoads).Count() == 0)
                {
                    RunQuery(FindRandomPlace());
                    yield break;
                }

                if (result.status != ResponseStatus.OK)
                {
                    throw new Exception(string.Format("District data status was not OK (status = {0})", result.status));
                }
                // Kept so that LoadSuggestions shows this place again after the panel is reopened,
                // until Back clears it.
                randomizedPlace = result;
                suggestionContent.transform.RemoveAllChildren();

                CitySuggestionTag suggestionLabel =
                    Instantiate(suggestionTag, suggestionContent.transform).GetComponent<CitySuggestionTag>();
                suggestionLabel.Init(this, result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogWarningFormat("{0} service failed: {1}", label, e.Message);
                SetCurrentState(CurrentState.ERROR);
            }
        }

        /// <summary>
        /// Static variant usable without a panel instance. It returns true with the data only when
        /// the cached file exists, parses and has status OK. In every other case the out value is
        /// null and the result is false, and parse errors are only logged.
        /// </summary>
        public static bool LoadDistrictsDataFromCacheStatic(long osmId, out DistrictsData districtDataChange)
        {

            // For example, OSM id 123 maps to
            // "<persistentDataPath>/DistrictsData/123_v<MAPS_VERSION>.json", the same name that
            // SaveToCache writes.
            string filePath = $"{Application.persistentDataPath}{DISTRICTS_DIRECTORY}/{osmId}_v{Vars.MAPS_VERSION}.json";
            if (File.Exists(filePath))
            {
                try
                {
                    DistrictsData loadedData = Serializer.ParseJsonFast<DistrictsData>(File.ReadAllBytes(filePath));
                    if (loadedData.status == ResponseStatus.OK)
                    {
                        Debug.Log("LoadDistrictsDataFromCacheStatic");
                        districtDataChange = loadedData;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.Log($"LoadDistrictsDataFromCacheStatic Error during loading districts data file: {osmId} - {e.Message}");
                }
            }
            districtDataChange = null;
            return false;
        }

        /// <summary>
        /// On a cache hit, this does the full work of a successful download except the districts
        /// write: it names the city, saves the suggestion and shows the districts. A false result
        /// tells the caller to download.
        /// </summary>
        private bool LoadDistrictsDataFromCache(long osmId, CitySuggestion chosenSuggestion)
        {

            string filePath = $"{Application.persistentDataPath}{DISTRICTS_DIRECTORY}/{osmId}_v{Vars.MAPS_VERSION}.json";
            if (File.Exists(filePath))
            {
                try
                {
                    DistrictsData loadedData = Serializer.ParseJsonFast<DistrictsData>(File.ReadAllBytes(filePath));
                    if (loadedData.status == ResponseStatus.OK)
                    {
                        if (chosenSuggestion != null)
                        {
                            loadedData.name = CitySuggestionTag.GetCityName(chosenSuggestion, new[] { Lang.GetSysLang(), Lang.GetGameLang() }); //If player translated city this will override cities name
                        }

                        playMenu.CampaignPlay = false;
                        // Re-saving the suggestion updates its write time, so it moves to the
                        // front of the list LoadSuggestions builds.
                        SaveCitySuggestion();
                        playMenu.ShowDistricts(loadedData);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.Log($"Error during loading districts data file: {osmId} - {e.Message}");
                }
            }

            return false;
        }

        private void SaveToCache(DistrictsData districtsData)
        {
            try
            {
                // Any failure, including a missing chosen suggestion, is logged and does not stop
                // the districts from being shown. The suggestion is saved either way.
                string filePath = $"{Application.persistentDataPath}{DISTRICTS_DIRECTORY}/{chosenSuggestion.osmId}_v{Vars.MAPS_VERSION}.json";
                File.WriteAllText(filePath, Serializer.ObjectToJsonFast(districtsData));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error when trying to save districts data: " + e.Message);
            }
            SaveCitySuggestion();
        }

        private void SaveCitySuggestion()
        {
            try
            {
                // The suggestion is written whole as JSON. LoadSuggestions reads these files back
                // and passes them to TranslateResponse as cached entries, which skips the language
                // filter and distance sort.
                string filePath = $"{Application.persistentDataPath}{SUGGESTIONS_DIRECTORY}/{chosenSuggestion.osmId}_v{Vars.MAPS_VERSION}.json";
                File.WriteAllText(filePath, Serializer.ObjectToJsonFast(chosenSuggestion));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error when trying to save city suggestion: " + e.Message);
            }
        }

        /// <summary>
        /// Called from Init; the player can turn the pop-up off in gameplay options.
        /// </summary>
        private void SuggestCityToPlayer()
        {
            if (Config.instance.playerConfig.options.gameplay.dontShowSuggestedCityPopUp)
            {
                return;
            }

            // Going through RunQuery means any search the player starts before the IP lookup
            // returns stops this pop-up request.
            RunQuery(ShowSuggestedCityPopUp());
        }

        /// <summary>
        /// Asks the IP service for nearby cities, without small ones, and takes the first as the
        /// best guess. Its coordinates are saved even when no pop-up is shown, and
        /// TranslateResponse later sorts suggestions by distance from that point. The pop-up is
        /// skipped unless the main play menu panel is current and no save lies within 50 of the
        /// guessed city.
        /// </summary>
        private IEnumerator ShowSuggestedCityPopUp()
        {
            var response = new WebServiceManagerRoutines.Response();
            yield return webServiceManager.TranslateByIpService(false, response);
            try
            {
                var result = Serializer.ParseJsonFast<SuggestionList>(response.request.downloadHandler.text);

                if (result.status == ResponseStatus.OK && result.cities.Length > 0)
                {
                    CitySuggestion bestGuessCity = result.cities[0];
                    SaveLatLon(bestGuessCity);

                    // "UNKNOWN" stands in when the response has no resolved IP, so the analytics
                    // events always carry an IP field.
                    string localIP = result.resolvedIp ?? "UNKNOWN";

                    if (!playMenu.IsCurrentPanel(playMenu.Panels.playMenuPanel) 
                        || IsAnySaveLocationCloseToSuggestedCity(new GeoCoordinates(bestGuessCity.lat, bestGuessCity.lon)))
                    {
                        yield break;
                    }

                    Canvas playMenuCanvas = playMenu.GetPlayMenuCanvas();
                    string text = string.Format(LEManager.Get("text.descriptions.City Suggestion"), bestGuessCity.name);
                    UnityAction buttonYes = () =>
                    {
                        GameStateManager.instance.GaV4.LogEvent("Suggested City", "Yes", $"City name: {bestGuessCity.name} IP {localIP}");
                        // Accepting switches to this search panel, with the main play menu panel
                        // as the one it was opened by, and starts loading the guessed city as if
                        // the player had picked it.
                        playMenu.SetPanel(playMenu.Panels.searchPanel, playMenu.Panels.playMenuPanel);
                        GetDistrictsDataSuggestion(bestGuessCity);
                        PopUpWindow.Hide();
                    };
                    UnityAction buttonNo = () =>
                    {
                        GameStateManager.instance.GaV4.LogEvent("Suggested City", "No", $"City name: {bestGuessCity.name} IP {localIP}");
                    };
                    UnityAction buttonCancel = () =>
                    {
                        GameStateManager.instance.GaV4.LogEvent("Suggested City", "Wrong city", $"City name: {bestGuessCity.name} IP {localIP}");
                    };

                    string additionalText = LEManager.Get("text.descriptions.Wrong City");
                    PopUpWindow.CreatePopUpWindow(playMenuCanvas, text, buttonYes, buttonNo, buttonCancel, "Yes", "No", additionalText, true);
                    PopUpWindow.ShowToggle();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Translate service failed" + e.StackTrace);
            }
        }

        private void SaveLatLon(CitySuggestion bestGuessCity)
        {
            Config.instance.playerConfig.lat = bestGuessCity.lat;
            Config.instance.playerConfig.lon = bestGuessCity.lon;
            // The coordinates are written to the player config and saved, so they persist beyond
            // this session.
            Config.instance.SavePlayerConfig();
        }

        private bool IsAnySaveLocationCloseToSuggestedCity(GeoCoordinates suggestedCityGeoCoordinates)
        {
            // Returns on the first save within range, so a player with no saves always gets false.
            foreach (var item in playMenu.GetSaves())
            {
                var distance = suggestedCityGeoCoordinates.DistanceTo(new GeoCoordinates(item.lat, item.lon));
                if (distance <= 50d) // 50 meters       
                {
                    Debug.LogFormat("Player have save '{0}' close to his world position, suggested city popup will not be displayed", item.fileName);
                    return true;
                }
            }

            return false;
        }

        private void LoadRandomDistrict()
        {
            GameStateManager.instance.SetState(new LoadRandomDistrictState());
        }

        #region Globe Methods

        private void GlobeClickedLatLon(float lat, float lon)
        {
            // The globe raises clicks for every panel; only the search panel turns them into a
            // lookup that centres the globe and searches at that point.
            if (!playMenu.IsCurrentPanel(this))
            {
                return;
            }
            playMenu.ShowOnEarth(lat, lon);
            SearchByLatLon(lat, lon);
        }

        #endregion

        /// <summary>
        /// Panel display states passed to SetCurrentState; each one except NONE makes exactly one
        /// bar or the suggestion list visible.
        /// </summary>
        private enum CurrentState
        {
            SEARCHING,
            DOWNLOADING,
            ERROR,
            SUGGESTIONS,
            NOT_FOUND,
            TO_SMALL,
            NONE
        }
    }
}
