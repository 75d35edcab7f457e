/*
 * XML definition of one incident type, whose attributes and child elements describe its scenes,
 * dialog, reports and tuning values. GetPOIRequired iterates scenes, so OnRead should run after
 * loading to replace a null array with an empty one. It returns one PoiType per usable scene,
 * repairing spacing and case in each scene's poi text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using System.Globalization;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentType
	{
		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string dlc;

		[XmlAttribute]
		public string properties;

		[XmlElement("init")]
		public GenericIncidentElementTemplate init;

		[XmlElement("scene")]
		public IncidentSceneTemplate[] scenes;

		[XmlElement("dialog")]
		public IncidentDialogTemplate dialog;

		[XmlElement("aar")]
		public AfterActionReports aar;

		[XmlAttribute("actionOnEnd")]
		public string actionOnEnd;

		/// <summary>
		/// Fields without XML attributes are read by XmlSerializer as child elements.
		/// </summary>
		public List<string> type = new List<string>();
		public List<string> tag = new List<string>();
		public float timeToReact;
		public float opinionEffect;
		public float onIgnore;
		public float popularity;
		public float popularityInEvent;
		public float visibility;
		public bool isScenario;
		public int callLevel = -1;
		public bool isSolvable = true;
		public int searchSize;
		public bool forceStart;
		public float timeToSetLocation = 240f;
		public float timeToExpired = 35f;
		public bool isLocationSet;
		public int lastDuty;
		[System.Obsolete("we don't implement traffic anymore")]
		public long trafficAffinity;
		public long stage;
		public string loadPath;
		[XmlIgnore]
		public ParsedIncidentTags parsedTags;

		public void OnRead()
		{
			if(scenes == null)
			{
				scenes = new IncidentSceneTemplate[0];
			}
		}


		/// <summary>
		/// A fixed en-US culture keeps ToUpper independent of the player's locale.
		/// </summary>
		static CultureInfo sgciEn = new CultureInfo("en-US", false);
		public List<PoiType> GetPOIRequired()
		{
			List<PoiType> typesArr = new List<PoiType>();
			string[] str1 = System.Enum.GetNames(typeof(PoiType));
			foreach(IncidentSceneTemplate sc in scenes)
			{
				string poiType = sc.poiType;
				if(!string.IsNullOrEmpty(poiType))
				{
					// Repair order is exact name, then trimmed, then trimmed and upper-cased; e.g.
					// ' road' becomes 'road', then 'ROAD', matching PoiType.ROAD with a warning.
					if(!str1.Contains(poiType))
					{
						string trimed = poiType.Trim();
						if(str1.Contains(trimed))
						{
							Debug.LogWarning("Trim poiType for incydent " + poiType + ", error for incident " + id);
							poiType = trimed;
						}
						else
						{
							string upper = trimed.ToUpper(sgciEn);
							if(str1.Contains(upper))
							{
								Debug.LogWarning("ToUpper poiType for incydent " + poiType + ", error for incident " + id);
								poiType = upper;
							}
						}
					}
					// Only names that match after repair are parsed; others are dropped, so the
					// list can be shorter than scenes, and their error log is hidden when
					// hideDebugAnoyingLogs is set.
					if(str1.Contains(poiType))
					{
						typesArr.Add((PoiType)System.Enum.Parse(typeof(PoiType), poiType));
					}
					else if(!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
					{
						Debug.LogError("There is no PoiType of type " + poiType + ", error for incident " + id);
					}
				} else
				{
					// A scene without a poi attribute requires a road.
					typesArr.Add(PoiType.ROAD);
				}
			}
			return typesArr;
		}

		public IncidentPopularities GetPopularity()
		{
			return new IncidentPopularities(popularity, this);
		}
	}
}
