/*
 * Asset that maps string ids to sprites from a list edited in the inspector. Lookups go through a
 * dictionary built once on first use, and unknown ids fall back to a default sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
	[CreateAssetMenu(fileName = "StringToSprite", menuName = "ScriptableObjects/StringToSprite")]

	public class StringToSprite: ScriptableObject
	{

		[System.Serializable]
		class StringToSpriteFake
		{
			public string id;
			public Sprite sprite;
		}

		[SerializeField]
		private List<StringToSpriteFake> list;

		[SerializeField]
		private Sprite defaultSprite;

		private Dictionary<string,Sprite> dictionary;

		private void MyInit()
		{
			// Once the dictionary is built, later changes to list are not seen by lookups.
			if (dictionary != null) 
			{
				return;
			}

			dictionary = new Dictionary<string, Sprite> ();
			for (int i = 0; i < list.Count; i++) 
			{
				// A duplicate id makes Dictionary.Add throw partway through the loop.
				dictionary.Add (list [i].id, list [i].sprite);
			}
		}

		public Sprite GetSprite(string id)
		{
			MyInit ();

			// A null id makes ContainsKey throw instead of returning the default sprite.
			if (dictionary.ContainsKey (id) == false) 
			{
				return defaultSprite;
			}

			return dictionary [id];
		}

		public bool SpriteContains(string id)
		{
			MyInit ();

			return dictionary.ContainsKey (id);
		}
	}
}
