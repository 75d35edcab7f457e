/*
 * Builds a registry of incident types keyed by id from XML text datasets: bundled resources first,
 * then StreamingAssets files, then mod overrides. Each dataset is checked to pick between the
 * legacy reportTypes format, which is translated into scene property strings, and the serialized
 * IncidentTypeList format, whose expression properties are run at load. Loading runs as a
 * time-sliced iterator that the constructors drain at once or that InitMetod hands to a coroutine.
 * After all datasets are in, every stored type gets its parsed tags, and SetPopularities can later
 * overwrite popularity per level.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using System.Collections;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.utilities;
using System.Collections.Generic;
using Assets.Scripts.General;
using System.Xml.Serialization;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.workshop.mods;
using System.Linq;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.util;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.dlc;
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.operator112.gamelogic.incidents
{

	public class IncidentTypes
	{
        /// <summary>
        /// Shared by both loaders. LoadIncidentTypes overwrites an existing id, so a later dataset
        /// replaces an earlier one, while LoadLegacyIncidentTypes skips ids already present.
        /// </summary>
        public Dictionary<string, IncidentType> incidentTypes = new NiceDictionary<string, IncidentType>();
		/// <summary>
		/// Read only while loading: when set, an incident with id rep_piracy gets popularity 1.
		/// </summary>
		public static bool PiracyMode = false;
		/// <summary>
		/// These three are assigned only in Init and read by LoadIncidentTypes, so that public
		/// method depends on Init having run first; the parameterless constructor leaves them null.
		/// </summary>
		OperatorExpressions exp;
		CityDataFuncLibrary cityFunc;
        ExpressionsData exprData;
            
		/// <summary>
		/// Runs the whole load synchronously by draining the Init iterator in a loop, so its
		/// time-slice yields only return to this loop and the frame is held until every dataset is
		/// read.
		/// </summary>
		public IncidentTypes (CityDataFuncLibrary cityData, WeatherForecast weather, LevelData levelData)
		{
			Debug.Log("this bad on performance you shouduse InitMetod");
			var data = Resources.LoadAll<TextAsset>(Singleton<Config>.instance.devConfig.incidents.incidentsDB);
			var devIncidents= LoadDevAssets();
			var modsIncidents = IncidentsOverrides.modsIncidents;

			var init = Init(cityData, weather, levelData, data.Select(d=> new Tuple<string,string>(d.text, d.name))
				.Concat(devIncidents)
				.Concat(modsIncidents));
			while (init.MoveNext()) { }
		}

		/// <summary>
		/// Leaves the registry empty and the expression state unset.
		/// </summary>
		public IncidentTypes() { }

		/// <summary>
		/// Loads a single dataset given as text plus a name, which is used in logs and by the XML
		/// parser, without the resource, dev or mod sources.
		/// </summary>
		public IncidentTypes (CityDataFuncLibrary cityData, WeatherForecast weather, LevelData levelData, string data, string dataName)
		{
			var init = Init(cityData, weather, levelData, new [] { new Tuple<string, string>(data, dataName) });
			while (init.MoveNext()) { }
		}

		/// <summary>
		/// Uses the same sources as the three-argument constructor, but yields the Init iterator so
		/// a Unity coroutine can run it across frames.
		/// </summary>
		public IEnumerator InitMetod(CityDataFuncLibrary cityData, WeatherForecast weather, LevelData levelData)
		{
			var data = Resources.LoadAll<TextAsset>(Singleton<Config>.instance.devConfig.incidents.incidentsDB);
			var devIncidents = LoadDevAssets();
			var modsIncidents = IncidentsOverrides.modsIncidents;
			yield return Init(cityData, weather, levelData, data.Select(d=> new Tuple<string,string>(d.text, d.name))
				.Concat(devIncidents)
				.Concat(modsIncidents));
		}

		IEnumerator Init(CityDataFuncLibrary cityData, WeatherForecast weather, LevelData levelData, IEnumerable<Tuple<string, string>> data)
		{
			var timeLastFrame = Time.realtimeSinceStartup;
			// Budget of one fifteenth of a second. After each dataset, if more real time than that
			// has passed since the last yield, the iterator yields a frame. For example, three
			// datasets taking 0.03 s each yield once, after the third (0.09 s > 0.067 s).
			var timeCheck = 1f / 15f;

			exp = new OperatorExpressions();
			cityFunc = cityData;
			exprData = new ExpressionsData() {
				weather = weather
			};

			foreach (Tuple<string, string> dataset in data) {
				// Each dataset loads inside its own try, so a malformed file is logged by name and
				// loading goes on with the next; types it added before failing stay in the
				// registry.
				try {
					if (IsLegacyIncidentType (dataset.Item1, "reportTypes")) {
						LoadLegacyIncidentTypes (dataset.Item1);
					} else {
						LoadIncidentTypes (dataset.Item1, dataset.Item2);
					}
				} catch (System.Exception) {
					Debug.LogFormat ("Failed to load {0}", dataset.Item2);
				}
                
				if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) {
					yield return null;
					timeLastFrame = Time.realtimeSinceStartup;
				}
			}
            
			// Tags are parsed only after all datasets are in, so each stored type, including one
			// replaced by a later dataset, is parsed once in its final form.
			foreach (var inc in this.incidentTypes.Values) {
				inc.parsedTags = new ParsedIncidentTags (inc);
			}
		}     

		public IncidentType GetIncidentTypeByID (string id)
		{
			// A missing id is logged as an error and gives null rather than throwing, so callers
			// must check the result.
			if (incidentTypes.ContainsKey (id))
				return incidentTypes [id];
			else {
				Debug.LogError ("No such ID! " + id);
				return null;
			}
		}

		void LoadLegacyIncidentTypes (string dataset)
		{
			var xmlDoc = new XmlDocument ();
			// A null resolver stops the parser from fetching external resources, such as DTDs,
			// that the dataset refers to.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml (dataset);
			XmlElement root = xmlDoc.DocumentElement;
			// Legacy data is read from the reportTypes element under the root; each child element
			// becomes one incident type with a single generated scene.
			XmlNode typesNode = root.SelectSingleNode ("reportTypes");

			foreach (XmlElement xmlElement in typesNode.ChildNodes) {
				string typeFromXML = xmlElement.GetAttribute ("type");
				string tagFromXML = xmlElement.GetAttribute ("tag");
				// The check uses the stored key, which carries the legacy911_ prefix with rep_
				// removed.
				if (!incidentTypes.ContainsKey("legacy911_" + xmlElement.GetAttribute ("id").Replace ("rep_", string.Empty))) {
                    
					// The float fields are parsed with invariant culture and searcharea with
					// int.Parse, so a missing or empty attribute throws and ends the rest of this
					// dataset through Init's catch.
					var incidentType = new IncidentType () {
						id = "legacy911_" + xmlElement.GetAttribute ("id").Replace ("rep_", string.Empty),
						dlc = xmlElement.GetAttribute ("dlc"),
						type = new [] { typeFromXML }.ToList (),
						tag = new [] { tagFromXML }.ToList (),
						timeToReact = ParseFloat (xmlElement.GetAttribute ("timeToReact")),
						opinionEffect = ParseFloat (xmlElement.GetAttribute ("opinionEffect")),
						popularity = ParseFloat (xmlElement.GetAttribute ("popularity")),
						visibility = ParseFloat (xmlElement.GetAttribute ("visibility")),
						aar = new AfterActionReports (),
						searchSize = int.Parse( xmlElement.GetAttribute("searcharea"))
					}; 
                    
					var scene = new IncidentSceneTemplate () {
						id = incidentType.id + "_scene"
					};
					// Scene properties are built as text in the expression syntax, each statement
					// ending in a semicolon, starting with isActive=1 and a location statement.
					scene.properties += "isActive=1;";
					incidentType.aar.items = new IncidentElement[] { };
                    
					// The location defaults to the building POI type. A poi attribute other than
					// building is matched against the lowercased PoiType names, and the first name
					// in enum order that contains the value is used; if none contains it, the
					// default stays.
					string locationString = "location = AtPOI(" +
						 PoiType.BUILDING.ToString ().ToLower () + ");";
					if (xmlElement.HasAttribute ("poi")) {
						string poiName = xmlElement.GetAttribute ("poi");
						if (poiName != PoiType.BUILDING.ToString ().ToLower ()) {
							var locations = System.Enum.GetValues (typeof(PoiType));
							foreach(var location in locations) {
								var loc = location.ToString().ToLower();
								if(loc.Contains(poiName)) {
									locationString = "location = AtPOI(" +
									loc + ");";
									break;
								}                        		
							}                      	
						}
					}
					scene.properties += locationString;               

					// Every attribute of the element is passed on, so the scene's suspects,
					// injured and work entries depend on which attribute names are present.
					XmlAttributeCollection paramAttrList = xmlElement.Attributes;
					for (int i = 0; i < paramAttrList.Count; i++) {
						ParseLegacyIncidentAttribute (xmlElement, paramAttrList [i], scene);
					}
                    
					incidentType.scenes = new [] { scene };
					incidentTypes.Add (incidentType.id, incidentType);
				}
			}

			Debug.Log ("Loading legacy incident types COMPLETE! types no: " + incidentTypes.Count);
		}

		public IEnumerable<IncidentType> GetIncidentTypes()
		{
			return incidentTypes.Values;
		}

        public IEnumerable<string> GetIncidentTypeIds()
        {
            return incidentTypes.Keys;
        }

		/// <summary>
		/// Attribute names are matched by substring and tested in order, so a name is handled by
		/// the first branch whose key it contains, and a name matching no key is ignored. Two
		/// attributes containing the same key rebuild the same array, and the later one wins.
		/// </summary>
		void ParseLegacyIncidentAttribute (XmlElement xmlElement, XmlAttribute xmlAttribute, IncidentSceneTemplate incidentScene)
		{
			if (xmlAttribute.Name.Contains ("criminalsNumber")) {
				// The attribute value is the count. For example criminalsNumber=2 creates suspects
				// criminalsNumber0 and criminalsNumber1, each given bill, prison, aggressiveness
				// and weapon settings from whichever of the element's other attributes are
				// present.
				incidentScene.suspects = new GenericIncidentElementTemplate[int.Parse (xmlAttribute.Value)];
				for (int i = 0; i < incidentScene.suspects.Length; i++) {
					incidentScene.suspects [i] = new GenericIncidentElementTemplate (
						xmlAttribute.Name + i, null);
					SetPropertiesForSuspect (incidentScene.suspects [i], xmlElement);
				}
			} else if (xmlAttribute.Name.Contains ("injuried")) {
				incidentScene.injured = new GenericIncidentElementTemplate[int.Parse (xmlAttribute.Value)];
				for (int i = 0; i < incidentScene.injured.Length; i++) {
					incidentScene.injured [i] = new GenericIncidentElementTemplate (
						xmlAttribute.Name + i, 
						string.Format ("onsiteItemType = {0};", OnsiteItemType.INJURED));
					// Only the exact name injuriedLight gets the higher health range 0.5 to 0.9;
					// any other name containing injuried gets 0.1 to 0.5.
					if (xmlAttribute.Name == "injuriedLight") {
						incidentScene.injured [i].properties += "hp = [0.5, 0.9];";
					} else {
						incidentScene.injured [i].properties += "hp = [0.1, 0.5];";
					}
				}
			} else if (xmlAttribute.Name.Contains ("techwork")) {
				// The work entries copy the attribute value into the expression text as the work
				// amount, unparsed.
				incidentScene.techWork = new GenericIncidentElementTemplate[1];
				incidentScene.techWork [0] = new GenericIncidentElementTemplate ();
				incidentScene.techWork [0].properties += "workAmount = " + xmlAttribute.Value +
				"; onsiteItemType= TECH;";                   
			} else if (xmlAttribute.Name.Contains ("firework")) {
				incidentScene.fireWork = new GenericIncidentElementTemplate[1];
				incidentScene.fireWork [0] = new GenericIncidentElementTemplate ();
				incidentScene.fireWork [0].properties += "workAmount = " + xmlAttribute.Value +
				"; onsiteItemType= FIRE;";
			} else if (xmlAttribute.Name.Contains ("bombwork")) {
				incidentScene.defuseBombWork = new [] { new GenericIncidentElementTemplate () };
				incidentScene.defuseBombWork [0].properties += string.Format ("workAmount = {0}; onsiteItemType = {1};",
					xmlAttribute.Value, OnsiteItemType.BOMB);
			}
		}

		/// <summary>
		/// Appends one expression statement to the suspect for each legacy attribute present.
		/// Numbers are written in invariant culture so the decimal separator stays a dot.
		/// </summary>
		void SetPropertiesForSuspect (GenericIncidentElementTemplate suspect, XmlElement xmlElement)
		{
			// With billRange, the bill becomes a range from bill to bill plus billRange: bill=100
			// and billRange=50 give bill = [100, 150];. Without billRange, a bill attribute is
			// copied as a single value.
			if (xmlElement.HasAttribute ("billRange")) {
				float bill = this.ParseFloat(xmlElement.GetAttribute ("bill"));
				float billRange = this.ParseFloat(xmlElement.GetAttribute ("billRange"));
				suspect.properties += string.Format (System.Globalization.CultureInfo.InvariantCulture, "bill = [{0}, {1}];",
					bill, bill + billRange);
			} else if (xmlElement.HasAttribute ("bill")) {
				suspect.properties += "bill = " + xmlElement.GetAttribute ("bill") + ";";
			}
			if (xmlElement.HasAttribute ("prisonChance")) {
				float prisonChance = this.ParseFloat(xmlElement.GetAttribute ("prisonChance"));
				// A chance of exactly 1 becomes the fixed prison = 1;, and any other value v
				// becomes the range prison = [0 , v];.
				if (prisonChance != 1) {
					suspect.properties += "prison = [0 , " + prisonChance.ToString (System.Globalization.CultureInfo.InvariantCulture) + "];";
				} else {
					suspect.properties += "prison = 1;";
				}
			}
			if (xmlElement.HasAttribute ("fightRisk")) {
				suspect.properties += "aggressiveness = [0, " + xmlElement.GetAttribute ("fightRisk") + "];";
			}
			if (xmlElement.HasAttribute ("criminalsArmed")) {
				// The armed chance splits the weapon into weighted options: criminalsArmed=0.25
				// gives weapon = [0.75:e_fist | 0.25:e_pistol];.
				float armedChance =  this.ParseFloat(xmlElement.GetAttribute ("criminalsArmed"));
				suspect.properties += "weapon = [" + (1 - armedChance).ToString (System.Globalization.CultureInfo.InvariantCulture) + ":e_fist | " + (armedChance).ToString (System.Globalization.CultureInfo.InvariantCulture) + ":e_pistol];";
			}

		}

        /// <summary>
        /// Invariant culture makes a value such as 0.5 read the same under every system locale; an
        /// empty or malformed string throws FormatException.
        /// </summary>
        float ParseFloat(string v)
        {
            return float.Parse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Collects every .xml file in the Incidents folder under StreamingAssets, then drops the
        /// facility, water, pandemic and lastduty files whenever the matching DLCInfo flag is
        /// false. The returned sequence is lazy, so each file's text is read only when the caller
        /// enumerates it.
        /// </summary>
        public IEnumerable<Tuple<string, string>> LoadDevAssets()
        {
            var directory = new DirectoryInfo(Application.streamingAssetsPath + "/Incidents");
            var files = directory.GetFiles("*.xml");

            var facilityFiles = files.Where(f => f.Name == "facility_incidents.xml");

            if (!DLCInfo.FACILITIES && facilityFiles != null && facilityFiles.Count() > 0){
                files = files.Except(facilityFiles).ToArray();
            }

            var waterFiles = files.Where(f => f.Name == "water_incidents.xml");

            if (!DLCInfo.WATER && waterFiles != null && waterFiles.Count() > 0){
                files = files.Except(waterFiles).ToArray();
            }        
            var pandemicFiles = files.Where(f => f.Name == "pandemic_incidents.xml");

            if (!DLCInfo.PANDEMIC && pandemicFiles != null && pandemicFiles.Count() > 0){
                files = files.Except(pandemicFiles).ToArray();
            }        

            var lastdutyFiles = files.Where(f => f.Name == "lastduty_incidents.xml");

            if (!DLCInfo.ZOMBIE && lastdutyFiles != null && lastdutyFiles.Count() > 0){
                files = files.Except(lastdutyFiles).ToArray();
            }

            return files
                .Select(f => new Tuple<string, string>(File.ReadAllText(f.FullName), f.Name));
        }    

		/// <summary>
		/// Deserializes an IncidentTypeList and runs its list-level expression properties with the
		/// city functions, the list and the expression data as context. If the list is active, it
		/// then registers each item whose dlc is empty or enabled.
		/// </summary>
		public void LoadIncidentTypes (string data, string dataFileName)
		{
			Debug.Log ("Loading incident types... \n ");
			var xmlParser = Serializer.GetVerboseXmlParser (typeof(IncidentTypeList), dataFileName);
			var stream = new MemoryStream (System.Text.Encoding.UTF8.GetBytes (data));
           
			IncidentTypeList incidentTypeList = xmlParser.Deserialize (stream) as IncidentTypeList;

			incidentTypeList.OnRead ();
			
			// List properties run before the active check, so they are evaluated even for a list
			// that is then skipped.
			if(incidentTypeList.properties != null) {
				exp.Run (new System.Object[] {cityFunc, incidentTypeList, exprData}, incidentTypeList.properties, true);
			}

			if (!incidentTypeList.active) {
				UnityEngine.Debug.Log("Skipping inactive incident list");
				return;
			}

			if (incidentTypeList != null && incidentTypeList.items != null) {
				foreach (IncidentType incidentType in incidentTypeList.items) {
					if (string.IsNullOrEmpty (incidentType.dlc) || Singleton<GameContent>.instance.IsDlcEnabledByCode (incidentType.dlc)) {
                                      
						// An item's properties and actionOnEnd expressions run and its search work
						// is built before it is stored, so a failure in any of these logs the id
						// and leaves the item out of the registry.
						try {
							exp.Run (new System.Object[] { incidentType, cityFunc }, incidentType.properties, true);                            
							exp.Run (new object[] { incidentType, cityFunc }, incidentType.actionOnEnd, true);
							CheckIfSearch (incidentType);
							// Assigning by key replaces a type with the same id from an earlier
							// dataset, which lets later sources such as mods override it.
							incidentTypes [incidentType.id] = incidentType;
						} catch (System.Exception e) {
							Debug.LogErrorFormat ("Cannot initialize incident {0}", incidentType.id);
							Debug.LogException (e);
						}
					}
					// This runs after the dlc check, once the item may already be stored. The
					// stored entry is the same object, so it also gets popularity 1.
					if (incidentType.id == "rep_piracy" && PiracyMode)
						incidentType.popularity = 1;  
				}
			}
			Debug.Log ("Loading incident types COMPLETE! types no: " + incidentTypes.Count);
		}

		/// <summary>
		/// Finds searchWork statements in each scene's raw property text and, when the value is
		/// positive, gives the scene one search work element with that amount. For example
		/// searchWork = 3 splits on '=' to " 3", parses to 3 and yields workAmount = 3;
		/// onsiteItemType= SEARCH;. If several statements match, the last positive one is kept, and
		/// a non-numeric value throws into LoadIncidentTypes' catch.
		/// </summary>
		void CheckIfSearch(IncidentType incidentType)
		{
			string className = "searchWork";
			int searcharea = 0;
			foreach(var scene in incidentType.scenes) {
				if(scene.properties.raw != null && scene.properties.raw.Contains(className) ) {
				
					var props = scene.properties.raw.Split(new [] {';' });
					foreach(var property in props) {
						if(property.Contains(className)) {
							searcharea = int.Parse(property.Split('=')[1]);
							if(searcharea > 0) {
								GenericIncidentElementTemplate[] SW = new GenericIncidentElementTemplate [] {
									new GenericIncidentElementTemplate(className, string.Format("workAmount = {0}; onsiteItemType= SEARCH;",searcharea))
								};
								scene.searchWork = SW;
							}
						}
					}
				}
			}			
		}

		/// <summary>
		/// Compares only the name of the root element's first child with startElement; Init passes
		/// reportTypes here to send a dataset to the legacy loader. The whole text is parsed here
		/// and again by the chosen loader.
		/// </summary>
		public static bool IsLegacyIncidentType (string dataset, string startElement)
		{
			var xmlDoc = new XmlDocument ();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml (dataset);
			XmlElement root = xmlDoc.DocumentElement;
			if (root.FirstChild.Name == startElement) {
				return true;
			} else {
				return false;
			}
		}

        /// <summary>
        /// Does nothing when the level lists no popularities. Otherwise, if the level's dev
        /// settings ask for it, every type is first set to zero so only the listed ids keep a
        /// popularity; then each listed id gets its value and is logged.
        /// </summary>
        public void SetPopularities(LevelData levelData) {
            if (levelData.incidentPopularities == null)
                return;
            if(levelData.devSettings != null && levelData.devSettings.incidentNullPopularities) {
                foreach(var incidentType in incidentTypes.Values) {
                    incidentType.popularity = 0;
                }
            }
            foreach (var incident in levelData.incidentPopularities) {
                // The id is looked up through the indexer, so the level's list should only name
                // ids that were loaded.
                incidentTypes[incident.id].popularity = incident.popularity;
                Debug.Log(incidentTypes[incident.id].id + " popularity: " + incidentTypes[incident.id].popularity);
            }
        }
    }
}
