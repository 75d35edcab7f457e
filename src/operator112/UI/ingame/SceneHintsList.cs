/*
 * Shows the hints of the currently selected scene on a fixed set of tag slots. SetHints subscribes
 * to that scene's show-info updates so the tags redraw whenever the scene changes them. Init hides
 * every tag and builds the icon map; it has to run before any hints are shown.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class SceneHintsList : MonoBehaviour
	{
		[SerializeField]
		private SceneHintIconsProvider iconsProvider;

		[SerializeField]
		private SceneHintTag[] tags;

		private SceneHints lastSceneHints;

		public void Init()
		{
			HideTags();
			iconsProvider.Init();
		}

		/// <summary>
		/// Unsubscribes from the previous scene first, so only the latest scene's updates redraw
		/// the tags.
		/// </summary>
		public void SetHints(SceneHints sceneHints)
		{
			if (lastSceneHints != null)
			{
				lastSceneHints.updateShowInfo -= SceneHints_updateShowInfo;
			}
			sceneHints.updateShowInfo += SceneHints_updateShowInfo;
			SetHints(sceneHints.hints);
			lastSceneHints = sceneHints;
		}

		private void SceneHints_updateShowInfo()
		{
			if (lastSceneHints != null)
			{
				SetHints(lastSceneHints.hints);
			}
			else
			{
				Debug.LogError("lastSceneHints==null why????");
			}
		}

		/// <summary>
		/// Hints beyond the number of tag slots are ignored. Each shown tag is filled first and
		/// then hidden again when its hint is not marked showInHint, because SetTag always
		/// activates the tag.
		/// </summary>
		private void SetHints(IList<HintDetails> hints)
		{
			HideTags();
			for (int i = 0; i < hints.Count; i++)
			{
				if (i >= tags.Length)
				{
					break;
				}
				tags[i].SetTag(hints[i], iconsProvider);
                if (hints[i].showInHint)
                {
					tags[i].Show();
                }
                else
                {
					tags[i].Hide();
                }
			}
		}

		public void HideTags()
		{
			foreach (SceneHintTag item in tags)
			{
					item.Hide();
			}
		}
	}
}
