/*
 * A ScriptableObject that maps WorkType values to sprites. iconsDictionary holds work icons from
 * serialized fields, and tooltipsDictionary holds tooltip pictures taken by name from a sprite
 * atlas. Init, called from Awake, builds both and must run before either is used.
 * GetWorkTooltipSprite resolves a tooltip from an icon id first and falls back to the work-type
 * table and then to a default sprite.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.workshop.mods;
using UnityEngine;
using UnityEngine.U2D;

namespace com.drarezo.operator112.UI.ingame
{
	[CreateAssetMenu(fileName = "OnsiteWorkIconDatabase", menuName = "ScriptableObjects/OnsiteWorkIconDatabase")]
	public class OnsiteWorkIconDatabase : ScriptableObject
	{
		[SerializeField]
		private Sprite fireWork;

		[SerializeField]
		private Sprite techWork;

		[SerializeField]
		private Sprite policeWork;

		[SerializeField]
		private Sprite medicalWork;

		[SerializeField]
		private Sprite handcuff;

		[SerializeField]
		private Sprite ticket;

		[SerializeField]
		private Sprite dead;

		[SerializeField]
		private Sprite search;

		[SerializeField]
		private Sprite bleed;

		[SerializeField]
		private Sprite reprimand;

		[SerializeField]
		private Sprite bomb;

		[SerializeField]
		private SpriteAtlas tooltipIcons;

		[SerializeField]
		private Sprite defaultTooltip;

		/// <summary>
		/// Public so other code can read work icons. Some types share sprites: ONSITE_SEARCH reuses
		/// search, FIRST_AID reuses medicalWork, and DYING and FIRST_AID_UNSTABLE both use bleed.
		/// </summary>
		public Dictionary<WorkType, Sprite> iconsDictionary;

		private Dictionary<WorkType, Sprite> tooltipsDictionary;

		private void Awake()
		{
			Init();
		}

		public void Init()
		{
			// Collection initializers call Add, so a repeated key here would throw when Init runs.
			iconsDictionary = new Dictionary<WorkType, Sprite>
			{
				{
					WorkType.FIRE,
					fireWork
				},
				{
					WorkType.TECH,
					techWork
				},
				{
					WorkType.POLICE,
					policeWork
				},
				{
					WorkType.MEDICAL,
					medicalWork
				},
				{
					WorkType.HANDCUFF,
					handcuff
				},
				{
					WorkType.TICKET,
					ticket
				},
				{
					WorkType.DEAD,
					dead
				},
				{
					WorkType.SEARCH,
					search
				},
				{
					WorkType.DYING,
					bleed
				},
				{
					WorkType.ONSITE_SEARCH,
					search
				},
				{
					WorkType.REPRIMAND,
					reprimand
				},
				{
					WorkType.BOMB,
					bomb
				},
				{
					WorkType.FIRST_AID,
					medicalWork
				},
				{
					WorkType.FIRST_AID_UNSTABLE,
					bleed
				}
			};
			// Only five work types have tooltip pictures, and SEARCH and ONSITE_SEARCH share one
			// atlas sprite; any other type falls through to defaultTooltip.
			tooltipsDictionary = new Dictionary<WorkType, Sprite>
			{
				{
					WorkType.FIRE,
					tooltipIcons.GetSprite("OnSitePic_fire")
				},
				{
					WorkType.TECH,
					tooltipIcons.GetSprite("OnSitePic_work")
				},
				{
					WorkType.SEARCH,
					tooltipIcons.GetSprite("OnSitePic_Searching")
				},
				{
					WorkType.ONSITE_SEARCH,
					tooltipIcons.GetSprite("OnSitePic_Searching")
				},
				{
					WorkType.BOMB,
					tooltipIcons.GetSprite("OnSitePic_Bomb")
				}
			};
		}

		/// <summary>
		/// Lookup order: override sprites, then the atlas sprite named by iconId, then the
		/// work-type table, then defaultTooltip.
		/// </summary>
		public Sprite GetWorkTooltipSprite(WorkType workType, string iconId)
		{
			Sprite sprite = null;
			if (!string.IsNullOrEmpty(iconId))
			{
				if (!IncidentsOverrides.worksIcons.IsNullOrEmpty())
				{
					// Override sprites are matched by sprite name, and the first match wins, so
					// they take precedence over atlas sprites with the same name.
					sprite = IncidentsOverrides.worksIcons.FirstOrDefault((Sprite s) => s.name == iconId);
					if (sprite != null)
					{
						return sprite;
					}
				}
				sprite = tooltipIcons.GetSprite(iconId);
				if (sprite != null)
				{
					return sprite;
				}
			}
			// Reached when iconId is null or empty, or when neither source has a sprite by that
			// name.
			if (tooltipsDictionary.ContainsKey(workType))
			{
				return tooltipsDictionary[workType];
			}
			return defaultTooltip;
		}
	}
}
