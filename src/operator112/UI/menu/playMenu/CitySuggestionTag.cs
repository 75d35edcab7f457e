/*
 * Drives one entry in the city search results, filled either from a search suggestion or from
 * district data that is already loaded. Init fills the name, region, coordinates and flag and
 * keeps the source, and a click later routes that source back to the search panel. Hovering points
 * the earth view at the city and, for suggestions read from cache, reveals a delete button that
 * removes the cached JSON file and destroys the tag.
 */
using System.IO;
using System.Linq;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.worldmaker;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class CitySuggestionTag : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] TextMeshProUGUI cityNameTxt;
        [SerializeField] TextMeshProUGUI cityRegionTxt;
        [SerializeField] TextMeshProUGUI cityPosTxt;

        [SerializeField] GameObject cityPopulationObject;
        [SerializeField] TextMeshProUGUI cityPopulationTxt;

        [SerializeField] Image flagIcon;
        [SerializeField] Button deleteBtn;

        [SerializeField] Animator deleteAnimator;
        static readonly int Show = Animator.StringToHash("show");
		static readonly int Disappear = Shader.PropertyToID("_disappear");
		CitySuggestion citySuggestion;
		DistrictsData districtsData;

		PlayMenuPanelSearch panelSearch;
        /// <summary>
        /// This is true only for suggestions read from cache, and only those can show the delete
        /// button or be deleted.
        /// </summary>
        bool fromCache;
        float lat, lon;

        /// <summary>
        /// The city name prefers a tag in the system language, then one in the game language.
        /// </summary>
        public void Init(PlayMenuPanelSearch panelSearch, CitySuggestion citySuggestion, bool fromCache)
        {
            this.citySuggestion = citySuggestion;
            this.panelSearch = panelSearch;
            this.fromCache = fromCache;

            string gameLang = Lang.GetGameLang();
            string sysLang = Lang.GetSysLang();
            cityNameTxt.text = GetCityName(citySuggestion, sysLang, gameLang);

            // Under the EN_US locale the region line shows "country, region"; under any other
            // locale it shows only the region.
            if(LocalizationEditor.LEManager.CurrentLocSet == com.drarezo.utilities.CommonLanguages.EN_US)
            {
            cityRegionTxt.text = string.Format("{0}, {1}", citySuggestion.country, citySuggestion.region);
            }
            else
            {
            cityRegionTxt.text = string.Format("{0}", citySuggestion.region);
            }

            // A missing population hides the whole population row instead of showing an empty
            // value.
            if (citySuggestion.population != null)
            {
                cityPopulationTxt.text = citySuggestion.population.ToString();
            }
            else
            {
                cityPopulationObject.SetActive(false);
            }
            
            lat = citySuggestion.lat;
            lon = citySuggestion.lon;
            cityPosTxt.text = MercatorProjection.LatLonToString(lat, lon);
            flagIcon.sprite = panelSearch.playMenu.GetCountryFlagSprite(citySuggestion.iso);
        }
        /// <summary>
        /// The name, country and flag all come from areas[0], so districtsData must have at least
        /// one area. The population row is always hidden on this path.
        /// </summary>
        public void Init(PlayMenuPanelSearch panelSearch, DistrictsData districtsData)
        {
            this.districtsData = districtsData;
            this.panelSearch = panelSearch;
            fromCache = false;

            string gameLang = Lang.GetGameLang();
            string sysLang = Lang.GetSysLang();

            cityNameTxt.text = districtsData.name;

            cityRegionTxt.text = districtsData.areas[0].country;

            
                cityPopulationObject.SetActive(false);
            

            lat = districtsData.lat;
            lon = districtsData.lon;
            cityPosTxt.text = MercatorProjection.LatLonToString(lat, lon);
         
            flagIcon.sprite = panelSearch.playMenu.GetCountryFlagSprite(districtsData.areas[0].isoCode);
        }

        /// <summary>
        /// The tag's own Button chooses the city, and deleteBtn deletes it.
        /// </summary>
        void Start () {
            ButtonAssignment.Assign(GetComponent<Button>(), ChooseCity);
            ButtonAssignment.Assign(deleteBtn, Delete);
        }

        /// <summary>
        /// Exactly one of the two sources is set by Init, so a null citySuggestion means the tag
        /// was built from district data.
        /// </summary>
        public void ChooseCity()
        {
            if (citySuggestion != null)
            {
                panelSearch.GetDistrictsDataSuggestion(citySuggestion);
            }
            else
            {
                panelSearch.ShowDistrictsData(districtsData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            panelSearch.ShowOnEarth(lat, lon);
            if (fromCache)
            {
                deleteAnimator.SetBool(Show, true);
            }
        }

        /// <summary>
        /// The delete button is hidden on every exit, whether or not it was shown.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            panelSearch.EarthIdle();
            deleteAnimator.SetBool(Show, false);
        }

        /// <summary>
        /// Languages are tried in the order given, and the first one that has a tag stops the
        /// search even if that tag's name is empty. An empty or identical localized name falls back
        /// to the plain name; otherwise both are shown. For example, with langs ("de", "en"), a de
        /// tag "München" and name "Munich", the result is "München (Munich)".
        /// </summary>
        public static string GetCityName(CitySuggestion citySuggestion, params string[] langs)
        {
            string cityName = null;
            if (citySuggestion.nameTags != null)
            {
                for (int i = 0; i < langs.Length; i++)
                {
                    var cityTag = citySuggestion.nameTags.FirstOrDefault(tag => tag.lang == langs[i]);
                    if (cityTag != null)
                    {
                        cityName = cityTag.name;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(cityName) || cityName == citySuggestion.name)
            {
                return citySuggestion.name;
            }

            return cityName + " (" + citySuggestion.name + ")";
        }

        /// <summary>
        /// Only cached suggestions have a file to delete. For example, osmId 123 with maps version
        /// 4 gives ".../CitySuggestions/123_v4.json".
        /// </summary>
        void Delete()
        {
            if (fromCache == false)
            {
                return;
            }
            string path = null;
            try
            {
                path = Application.persistentDataPath + "/CitySuggestions" + "/" + citySuggestion.osmId + "_v" + Vars.MAPS_VERSION + ".json";
                // Destroy runs only after File.Delete returns, so if the delete throws, the tag
                // stays and only a warning is logged.
                File.Delete(path);
                Destroy(gameObject);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Error when trying to delete file: " + path + " - " + e.Message);
            }
        }
    }
}
