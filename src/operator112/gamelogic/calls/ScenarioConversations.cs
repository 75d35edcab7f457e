/*
 * Loads call definitions from XML into incident types keyed by call id, and builds playable
 * incident instances from them; it also picks and paces randomly generated calls. Text comes from
 * per-call folders under the streaming assets, from custom call folders or from DLC bundles. Every
 * load ends in LoadAll, which stores each definition and runs its property expressions.
 * GenerateRandomCall takes an id from the level's call generator, checks it with CanSpawnCall and
 * CallLevelIsOk, and passes it to the call window.
 */
namespace com.drarezo.operator112.gamelogic.calls
{
	using Assets.Scripts.General;
	using com.drarezo.operator112.gamelogic.expressions;
	using com.drarezo.operator112.gamelogic.incidents;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.util;
	using com.drarezo.operator112.utils;
	using com.drarezo.utilities;
	using com.drarezo.utilities.extensions;
	using com.drarezo.utilities.templates;
	using com.drarezo.utilities.workshop.mods;
	using com.drarezo.worldmaker.data;
	using LocalizationEditor;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using UnityEngine;
	using System.Xml;

	public class ScenarioConversations
	{
		public CityArea CityArea;
		private OperatorExpressions exp = new OperatorExpressions();
		private object funcLib;
		private List<Conversation> conversations = new List<Conversation>();

		/// <summary>
		/// Keyed by call id. LoadAll overwrites entries, so reloading an id replaces its
		/// definition.
		/// </summary>
		private NiceDictionary<string, IncidentType> allConversations = new NiceDictionary<string, IncidentType>();

		/// <summary>
		/// CanSpawnCall removes any id whose required POI types exist in no district.
		/// </summary>
		public List<string> callIds { get; private set; }
		public List<string> loadedGeneratableConversations;

		// generator
		public List<string> generatableConversations = new List<string>();
		public List<string> generatableOnce = new List<string>();
		public List<string> generatedOnceCalls = new List<string>();
		public string lastGeneratedCall = string.Empty;
		public int lastCallID = -1;

		/// <summary>
		/// Delay range between calls in game time, which difficulty narrows. For example,
		/// difficulty 3 gives 30 - 2*3 = 24 up to 60 - 2*5 = 50.
		/// </summary>
		public int callTimesMin = 30;
		public int callTimesMax = 60;
		public float timeToNextCall;
		/// <summary>
		/// Ids already passed to TryStartCall. The same id is not passed again until
		/// ClearStartedCallsList empties this list.
		/// </summary>
		private List<string> tryingToStartCalls = new List<string>();

		private bool useHardcodedCalls;
		private List<string> generatableOnceReal;

		public ScenarioConversationsGenerationStrategy customGenerator;

		public ScenarioConversations(object funcLib)
		{
			this.funcLib = funcLib;

			this.timeToNextCall = UnityEngine.Random.Range(
				(this.callTimesMin - (Singleton<Config>.instance.devConfig.game.difficulty - 1f) * 3f),
				(this.callTimesMax - (Singleton<Config>.instance.devConfig.game.difficulty - 1f) * 5f));
			callIds = GetAllCallsIds(true);
		}

		public void ClearAllConversations()
		{
		}

		/// <summary>
		/// Ids are folder names: a folder "Calls/c_pin" yields "c_pin".
		/// </summary>
		public static List<string> GetAllCallsIds(bool with911Calls)
		{
			var list = new List<string>();
			foreach (var s in System.IO.Directory.GetDirectories(Application.streamingAssetsPath + "/Calls"))
			{
				var sHort = Path.GetFileName(s); 
				list.Add(sHort);
			}
			
			if (with911Calls)
			{
				list.AddRange(GetAllCallsIdsFrom911());
			}

			list.AddDistinctRange(CustomCalls.calls.Keys);
			
			return list;
		}

		public static List<string> GetAllCallsIdsFrom911()
		{
			var list = new List<string>();
			foreach (var s in System.IO.Directory.GetDirectories(Application.streamingAssetsPath + "/Calls_911"))
			{
				var sHort = Path.GetFileName(s);
				list.Add(sHort);
			}

			return list;
		}

		public IEnumerator SafeGenerateRandomCall()
		{
			this.attemptsToGenerateRandomCall = 0;
			yield return GenerateRandomCall();
		}

		/// <summary>
		/// Retries by calling itself until an id passes every check or the attempt budget runs out;
		/// SafeGenerateRandomCall resets that budget. A null id means the generator has nothing
		/// left, while an empty one is logged as an error.
		/// </summary>
		private IEnumerator GenerateRandomCall()
		{
			if (locked)
				yield break;
			var levelData = LevelDataHelper.GetLevelData();
			if (levelData == null)
			{
				Debug.LogError("Random call will not be generated, due to level data being null");
				yield break;
			}
			
			var id = levelData.GetCallGenerator().GetNextCallId();
			Debug.LogFormat("Trying to start call {0}", id);
			if (id == null)
			{
				Debug.Log("List of available calls ended");
				yield break;
			}

			if (string.IsNullOrEmpty(id))
			{
				Debug.LogError("Empty call id");
				yield break;
			}

			// CanSpawnCall goes first because it loads a missing definition, which the callLevel
			// lookups after it then read.
			if (CanSpawnCall(id) && CallLevelIsOk(id, levelData) && allConversations[id].callLevel <= LevelDataHelper.CallLevel)
			{
				if (tryingToStartCalls.Contains(id))
				{
					this.attemptsToGenerateRandomCall++;
					// With 5 calls left, a repeated id gives up after 36 attempts here, while a
					// failed check gives up after 16 in the else branch.
					if (levelData.GetCallGenerator().CallLeft() + 30 < attemptsToGenerateRandomCall)
					{
						Debug.LogErrorFormat("Any call, didn't met prerequisites to start, duty {0}, will have one call less", levelData.dutyNumber);
						yield break;
					}
					yield return GenerateRandomCall();
					yield break;
				}
				
				// Only an id that is not already being started reaches this line.
				tryingToStartCalls.Add(id);
				yield return MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.TryStartCall(id, forceReload: false, planedAnswered: null);
			}
			else
			{
				this.attemptsToGenerateRandomCall++;
				if (levelData.GetCallGenerator().CallLeft() + 10 < attemptsToGenerateRandomCall)
				{
					Debug.LogErrorFormat("Any call, didn't met prerequisites to start, duty {0}, will have one call less", levelData.dutyNumber);
					yield break;
				}
				yield return GenerateRandomCall();
			}
		}

		public void ClearStartedCallsList()
		{
			tryingToStartCalls = new List<string>();
		}

		/// <summary>
		/// A callLevel of -1 makes this false. So does a "c_911" id while the level turns those
		/// calls off.
		/// </summary>
		public bool CallLevelIsOk(string id, LevelData levelData)
		{
			if (IsCallFrom911(id) && levelData.are991CallsEnable == false)
			{
				return false;
			}
			
			return allConversations[id].callLevel != -1;
		}
		
		private void CheckCalls()
		{
			for (int i = this.callIds.Count - 1; i >= 0; i--)
			{
				this.CanSpawnCall(this.callIds[i]);
			}
		}

		/// <summary>
		/// "any" passes with no further check. An unknown id is loaded on demand and is refused if
		/// that load fails. Otherwise some district must hold every required POI type, and an id
		/// with no such district is dropped from callIds.
		/// </summary>
		public bool CanSpawnCall(string id)
		{
			if (id.Equals("any", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			if (!Singleton<Config>.instance.devConfig.incidents.generateCalls)
			{
				Debug.LogWarning("Preventy call Config.instance.devConfig.incidents.generateCalls");
				return false;
			}

			if (!this.allConversations.ContainsKey(id))
			{
				this.TryToLoadConversation(id, GetConversationPath(id, GetCallDirectory(id)));
				if (!this.allConversations.ContainsKey(id))
					return false;
			}

			List<PoiType> poiRequired = this.allConversations[id].GetPOIRequired();

			var dist = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetAllDistricts()
				.Where(d => !poiRequired.Except(d.existingPois).Any());

			if (dist != null && dist.Count() > 0)
				return true;

			Debug.Log(string.Format("Map doesn't contain POI for call {0}, removing from list", id));
			this.callIds.Remove(id);

			return false;
		}
		
		/// <summary>
		/// The timer is frozen while the current conversation is rolling. Once it runs out, the
		/// next delay is the difficulty range times five, e.g. 150 to 300 at difficulty 1.
		/// </summary>
		private bool CheckForNewCall()
		{
			if (MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.currentConv != null && MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.currentConv.rolling)
			{
                return false;
			}

			timeToNextCall -= TimeController.GameTimeDelta;
			if (timeToNextCall < 0)
			{
				this.timeToNextCall = UnityEngine.Random.Range(
					(this.callTimesMin - (Singleton<Config>.instance.devConfig.game.difficulty - 1f) * 3f),
					(this.callTimesMax - (Singleton<Config>.instance.devConfig.game.difficulty - 1f) * 5f)) * 5;
				return true;
			}
			return false;
		}

		private static bool locked = false;
		private int attemptsToGenerateRandomCall;

		/// <summary>
		/// Parses every file first, then registers them all. It yields a frame whenever more than
		/// 1/15 s of real time has passed since the last yield. Parsed file paths go into listDPath
		/// so that TryToLoadConversation skips them; files that failed to parse are not recorded.
		/// </summary>
		public IEnumerator LoadAllCallLoadAll(List<string> listId)
		{
			
			var timeLastFrame = Time.realtimeSinceStartup;
			var  timeCheck = 1/15f;
			
			listDPath.Clear();
			
			Debug.Log("StartLoading LoadAllCallLoadAll");
			List<IncidentListData> listIncidentListData = new List<IncidentListData>();
			List<string> listPath = new List<string>();
			
			foreach (var id in listId)
			{
				string path = GetConversationPath(id, IsCallFrom911(id) ? Singleton<Config>.instance.devConfig.incidents.calls911DB : Singleton<Config>.instance.devConfig.incidents.callsDB);
				string dpath = GetCallPath(id, path);
				if (File.Exists(dpath))
				{
					string txt = File.ReadAllText(dpath);
					try
					{
						
						IncidentListData incidentListData = IncidentListData.FromString(txt, path);
						listIncidentListData.Add(incidentListData);
						listPath.Add(path);
						listDPath.Add(dpath);
					}
					catch (Exception e)
					{
						Debug.LogError("Trying load IncidentListData but fail id=" + id);
						Debug.LogException(e);
					}

					if ((Time.realtimeSinceStartup - timeLastFrame) > timeCheck)
					{
						yield return null;
						timeLastFrame = Time.realtimeSinceStartup;
					}
				}
				else
				{
					Debug.LogError("Trying load bu Fail LoadAllCallLoadAll dpath=" + dpath);
				}
			}

			// Both lists gain entries together after a successful parse, so one index pairs each
			// parsed list with its folder.
			for (int j = 0; j < listIncidentListData.Count; j++)
			{
				var conversations = listIncidentListData[j];
				var path = listPath[j];
				LoadAll(conversations, path);
				if ((Time.realtimeSinceStartup - timeLastFrame) > timeCheck)
				{
					yield return null;
					timeLastFrame = Time.realtimeSinceStartup;
				}
			}
			Debug.Log("End LoadAllCallLoadAll");
		}

		private void LoadAll(IncidentListData conversations, string path )
		{
			
			foreach (var conversation in conversations.items)
			{
				allConversations[conversation.id] = conversation;
				conversation.loadPath = path;
				exp.Run(new object[] {conversation,funcLib}, conversation.properties,true);
			}
		}

		/// <summary>
		/// The disk load's result code is ignored; only the DLC attempt's code counts, and that
		/// attempt returns empty at once for an id that is already loaded. If there is no
		/// definition under the id, or the code is an error, resultConv gets a null object.
		/// </summary>
		public IEnumerator LoadConversationByID(string id, CoroutineResponse<IncidentInstance> resultConv, List<string> deactivatedIDs = null, bool forcereload = false, ILocationProvider locationProvider = null)
		{
			Debug.LogFormat("Loading conversation id: {0}", id);
			float tdebug = Time.realtimeSinceStartup;
			
			string fb = string.Empty;

			yield return null;
				
			TryToLoadConversation(id, GetConversationPath(id, GetCallDirectory(id)), forcereload);
			
			yield return null;
			
			if (MonoBehaviourSingleton<DlcBundleLoader>.instance)
			{
				fb = this.TryToLoadConversation(id, "dlc");
			}

			IncidentType incydentType = null;
			try
			{
				incydentType = allConversations[id];
			}
			catch
			{
				Debug.LogError("wrong id conversation");
			};

			if (fb == string.Empty && incydentType != null)
			{
				yield return LoadConversationNew(incydentType, resultConv, locationProvider);
				Debug.LogFormat("Loading conversation id: {0}, t: {1}", id, Time.realtimeSinceStartup - tdebug);
			}
			else
			{
				Debug.LogErrorFormat("LoadConversationByID {0} Error code - {1}", id, fb); 
				resultConv.responseObject = null;
			}
		}

		List<string> listDPath = new List<string>();

		/// <summary>
		/// For id "c_pin" and dest "Calls" this gives "&lt;streamingAssetsPath&gt;/Calls/c_pin/".
		/// GetCallPath relies on the trailing slash.
		/// </summary>
		public string GetConversationPath(string id, string dest)
		{
			return Application.streamingAssetsPath + "/" + dest + "/" + id + "/";
		}

		/// <summary>
		/// Returns "ERROR" only when an exception is thrown. Each skip (already loaded without
		/// force, file in listDPath, no file) returns string.Empty just like a success. force does
		/// not bypass the listDPath check.
		/// </summary>
		public string TryToLoadConversation(string id, string path, bool force = false)
		{			
			string txt = string.Empty;
			
			try
			{
				if (allConversations.ContainsKey(id) && !force)
				{
					Debug.Log("already loaded?");
					return string.Empty;
				}
				if (path == "dlc")
				{
					txt = MonoBehaviourSingleton<DlcBundleLoader>.instance.dlcConversations[id];
				}
				else
				{
					var dpath = GetCallPath(id, path);
					if (listDPath.Contains(dpath))
					{
						Debug.Log("Alredy Load call in LoadingScene");
						return string.Empty;
					}
					
					
					if (!File.Exists(dpath))
					{
						Debug.Log("no file at: "+ dpath);
						return string.Empty;
					}
				
					Debug.LogFormat("Reading conv from: {0}", dpath);
					
					txt = File.ReadAllText(dpath);
				}
				
				if (txt != null)
				{
					if (IncidentTypes.IsLegacyIncidentType(txt, "conversations"))
						txt = ParseLegacyConversation(txt);
				
					IncidentListData conversations = IncidentListData.FromString(txt, path);
					LoadAll(conversations, path);	
				}

				//Load additional . txt for mod translation
				var pathTranslation = path +"lang/"+ LEManager.CurrentLocSet + ".txt";
				if(File.Exists(pathTranslation))
				{
					LEManager.addDictionary(pathTranslation);
					Debug.Log("Reading lang from: "+ pathTranslation);
				}
				return string.Empty;
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("ERROR LOADING CONVERSATION {0}:\n{1}", id, e);
				return "ERROR";
			}
		}

		/// <summary>
		/// Custom calls ignore the given path. Otherwise ".../Calls/c_pin/" with "c_pin" gives
		/// ".../Calls/c_pin/c_pin.xml".
		/// </summary>
		private string GetCallPath(string id, string path)
		{
			if (CustomCalls.calls.ContainsKey(id))
			{
				return CustomCalls.calls[id].FullName + "/" + id + ".xml";
			}
			return path + id + ".xml";
		}

		/// <summary>
		/// Moves the attributes and deep-cloned children of the root's first grandchild into a new
		/// "incident" element, which then replaces the root's first child. In actionOnEnd
		/// attributes on the children of each copied child, "-&gt;active" becomes ".isActive", or
		/// else "actionHangup" becomes "Action(Hangup)". An attribute holding both gets only the
		/// first rewrite.
		/// </summary>
		private string ParseLegacyConversation(string txt)
		{
			var xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(txt);
			XmlElement documentElement = xmlDocument.DocumentElement;
			XmlNode node = documentElement.FirstChild.FirstChild;
			XmlElement xmlElement = documentElement.OwnerDocument.CreateElement("incident");
			foreach (XmlAttribute xmlAttribute in node.Attributes)
			{
				xmlElement.SetAttribute(xmlAttribute.Name, xmlAttribute.Value);
			}
			foreach (object obj in node.ChildNodes)
			{
				var node2 = (XmlNode)obj;
				var node3 = node2.CloneNode(true);
				foreach (object obj2 in node3.ChildNodes)
				{
					var xmlNode = (XmlNode)obj2;
					foreach (object obj3 in xmlNode.Attributes)
					{
						var xmlAttribute2 = (XmlAttribute)obj3;
						if (xmlAttribute2.Name == "actionOnEnd")
						{
							if (xmlAttribute2.Value.Contains("->active"))
							{
								xmlAttribute2.Value = xmlAttribute2.Value.Replace("->active", ".isActive");
							}
							else if (xmlAttribute2.Value.Contains("actionHangup"))
							{
								xmlAttribute2.Value = xmlAttribute2.Value.Replace("actionHangup", "Action(Hangup)");
							}
						}
					}
				}
				xmlElement.AppendChild(node3);
			}
			documentElement.ReplaceChild(xmlElement, documentElement.FirstChild);
			return xmlDocument.InnerXml;
		}
		
		/// <summary>
		/// Builds into a local response and copies it out only at the end. Without a provider,
		/// locations come from a CallLocationProvider over CityArea. For a conversation with id 12,
		/// the preloaded clip would be "c12_0".
		/// </summary>
		public IEnumerator LoadConversationNew(IncidentType incidentType, CoroutineResponse<IncidentInstance> resultConversation, ILocationProvider locationProvider)
		{
			CoroutineResponse<IncidentInstance> incidentInstance = new CoroutineResponse<IncidentInstance>();
			
			yield return new IncidentInstance.Builder(incidentType, exp)
				.SetFuncLibrary(funcLib)
				.SetCityArea(CityArea)
				.SetLocationProvider(locationProvider ?? new CallLocationProvider(CityArea))
				.Build(incidentInstance);

			var conv = incidentInstance.responseObject.conversation;
			if (conv != null)
			{
				ResourcesLoader.GetAudioClip("c" + conv.id + "_0", conv.loadedFromPath);
			}


			resultConversation.responseObject = incidentInstance.responseObject;
		}

		/// <summary>
		/// A test conversation makes the first call due at once. Otherwise the delay is half of
		/// TimeToNextCall, which is 15 to 29.5 with the default range.
		/// </summary>
		public void Prepare()
		{
			if (Singleton<Config>.instance.devConfig.incidents.testConversation != string.Empty)
			{
				this.timeToNextCall = 0f;
			}
			else
			{
				this.timeToNextCall = TimeToNextCall / 2;
			}
		}

		public float TimeToNextCall
		{
			// Both bounds are ints, so the integer Random.Range applies and excludes the maximum:
			// 30 to 59, with no difficulty adjustment.
			get { return UnityEngine.Random.Range(this.callTimesMin, this.callTimesMax); }
		}

		/// <summary>
		/// Compares only the first five characters: "c_car_crash" and "c_car_x" match on "c_car".
		/// Ids shorter than five characters never match.
		/// </summary>
		private bool AreSameGenTypes(string id1, string id2)
		{
			if (id1.Length < 5 || id2.Length < 5)
			{
				return false;
			}
			return id1.Substring(0, 5).Equals(id2.Substring(0, 5));
		}

		public IEnumerable<string> GetAllConversionIds()
		{
			return allConversations.Keys;
		}

		public static void ToggleCallLock(bool state)
		{
			locked = state;
		}

		private static string GetCallDirectory(string id)
		{
			return IsCallFrom911(id) 
				? Singleton<Config>.instance.devConfig.incidents.calls911DB 
				: Singleton<Config>.instance.devConfig.incidents.callsDB;
		}

		public static bool IsCallFrom911(string id)
		{
			return id.StartsWith("c_911");
		}
	}
}
