/*
 * Keeps achievement progress in a local XML file under the persistent data path, on top of the
 * achievement list held by BaseAchievementsPlatform. Init loads the file if it exists, falls back
 * to fresh data on any load error, and writes the file when the list is empty. Unlock and
 * IncrementBy change the in-memory achievement and save at once, but only while it is still
 * locked. Load merges the file's entries with registered achievements it lacks, and Save rewrites
 * the file with the full current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using UnityEngine.UI;

namespace com.drarezo.utilities.achievements.platforms
{
	public class OfflineAchievements : BaseAchievementsPlatform
	{
		private AchievementsData data;
		private const string FILE_NAME = "AchivData.xml";
		private string path;

		public override void Init()
		{
			path = Application.persistentDataPath + "/AchivData.xml";

			try
			{
				if (File.Exists(path))
				{
					Load();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Cannot load file " + path);
				Debug.LogException(e);
			}

			// Covers both a missing file and a failed load, so data is set before the list check
			// below.
			if (data == null)
			{
				data = new AchievementsData();
			}

			// An absent or empty list triggers a save, which writes the registered achievements to
			// the file.
			if (data.achievementList == null || data.achievementList.Count == 0)
			{
				Save();
			}
		}

		public override void Unlock(AchievementID id)
		{
			// An already unlocked achievement is left alone and causes no file write.
			if (!GetAchievement(id).isUnlocked)
			{
				GetAchievement(id).Unlock();				
				Save();
			}
		}

		public override void IncrementBy(AchievementID id, int value)
		{
			// Progress stops counting once unlocked; each accepted increment rewrites the whole
			// file.
			if (!GetAchievement(id).isUnlocked)
			{
				GetAchievement(id).IncrementBy(value);
				Save();
			}
		}

		protected override bool IsUnlocked(string id)
		{
			return GetAchievement(id).isUnlocked;
		}

		public void Load()
		{
			Debug.Log("Loading PlayerProfile from: " + path);
			// Deserialization errors propagate to Init, which logs them and falls back to fresh
			// data.
			data = (AchievementsData)DeserializeXML(path, typeof(AchievementsData));
			// Works on a copy of the loaded list, so data keeps its own list until Save replaces
			// it. Registered achievements that the file does not hold yet are kept.
			var loaded = new List<Achievement>(data.achievementList);
			// Matching is by ID, so a file entry takes the place of the registered achievement
			// with the same ID.
			loaded.AddRange(GetAllAchievements().Where(a => !data.achievementList.Any(l => l.ID == a.ID)));
			ReplaceAllAchievements(loaded);
		}

		public void Save()
		{
			// Refreshes data from the in-memory list first, so the file includes changes made
			// since the last load.
			data.achievementList = GetAllAchievements();
			XmlSerializer serializer = Serializer.GetVerboseXmlParser(typeof(AchievementsData), path);

			// FileMode.Create truncates any existing file, so each save replaces its contents
			// entirely.
			var fs = new FileStream(path, FileMode.Create);
			var sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
			serializer.Serialize(sw, data);
			fs.Close();
		}

		public object DeserializeXML(string path, Type type)
		{
			XmlSerializer serializer = Serializer.GetVerboseXmlParser(type, path);
			
			// FileMode.Open throws if the file is absent; Init only calls Load after File.Exists.
			var fs = new FileStream(path, FileMode.Open);
			object obj = serializer.Deserialize(fs);
			fs.Close();
			return obj;
		}


	}

	/// <summary>
	/// Root object written to and read from the XML file.
	/// </summary>
	[Serializable]
	public class AchievementsData {
		public List<Achievement> achievementList;
	}
}
