/*
 * Maps each scene hint type to the icon shown on hint tags. Init builds the map by looking up each
 * type's sprite by name in the serialized sprite list. Init must run before GetSprite(HintType),
 * because icons is only assigned there.
 */
namespace com.drarezo.operator112.UI.ingame
{
	using com.drarezo.operator112.gamelogic.incidents;
	using System.Collections.Generic;
	using UnityEngine;
	using Assets.Scripts.General;

	public class SceneHintIconsProvider : MonoBehaviour
	{
		[SerializeField]
		private Sprite defaultHintIcon;

		private NiceDictionary<HintType, Sprite> icons;

		[SerializeField] private List<Sprite> sprites;


		public void Init()
		{
			icons = new NiceDictionary<HintType, Sprite>
			{
				{
					HintType.ARMED,
					GetSprite("armed")
				},

				{
					HintType.ARREST,
					GetSprite("arrest")
				},

				{
					HintType.BIG_FIRE,
					GetSprite("bigFire")
				},

				{
					HintType.BIG_TECH,
					GetSprite("bigTech")
				},

				{
					HintType.BOMB,
					GetSprite("bomb")
				},

				{
					HintType.CHASE,
					GetSprite("chase")
				},

				{
					HintType.DEAD,
					GetSprite("dead")
				},

				{
					HintType.DOCTOR,
					GetSprite("doctor")
				},

				{
					HintType.FIRE,
					GetSprite("fire")
				},

				{
					HintType.FIRE_UNIT,
					GetSprite("fireUnit")
				},

				{
					HintType.LADDER,
					GetSprite("ladder")
				},

				{
					HintType.MEDIC,
					GetSprite("medic")
				},

				{
					HintType.POLICE,
					GetSprite("police")
				},

				{
					HintType.ROAD_BLOCK,
					GetSprite("roadBlock")
				},

				{
					HintType.SEARCH,
					GetSprite("search")
				},

				{
					HintType.TECH,
					GetSprite("tech")
				},

				{
					HintType.URGENT,
					GetSprite("urgent")
				},

				{
					HintType.SNOW_TECH,
					GetSprite("snowTech")
				},

				{
					HintType.INFECTED,
					GetSprite("infected")
				}
			};
		}

		/// <summary>
		/// Linear search that returns the first sprite with an exactly matching name. If none
		/// matches, an error is logged and the default hint icon is used, so a missing sprite never
		/// leaves an entry null.
		/// </summary>
		public Sprite GetSprite(string name)
		{
			Sprite s = null;
			for (int i = 0; i < sprites.Count; i++)
			{
				if (sprites[i].name == name)
				{
					s = sprites[i];
					break;
				}
			}
			if (s != null)
			{
				return s;
			}
			Debug.LogError("missing hint sprite using default");
			return defaultHintIcon;
		}

		/// <summary>
		/// Hint types left out of the map also fall back to the default icon.
		/// </summary>
		public Sprite GetSprite(HintType type)
		{
			if (icons.ContainsKey(type))
			{
				return icons[type];
			}
			return defaultHintIcon;
		}
	}
}
