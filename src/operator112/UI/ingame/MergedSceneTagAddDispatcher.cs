/*
 * Click target for assigning a dispatcher from a merged-scene tag. It keeps the district passed in
 * by the parent tag. Once progress data shows dispatchers unlocked, a left click opens that
 * district's info with the dispatcher list shown and plays the click sound; before that, clicks do
 * nothing.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class MergedSceneTagAddDispatcher : MonoBehaviour, IClickable
	{
		private District district;

		public void CleanStaticLocal()
		{
			district = null;
		}

		public float GetOrder()
		{
			return 0;
		}

		public void SetDistrict(District _district)
		{
			district = _district;
		}

		public void LeftMouseButtonClick()
		{
			if (!LevelDataHelper.GetProgressData().dispatchersUnlocked)
			{
				return;
			}
			GameManager.instance.incidentInfo.ShowDistrictInfo(district);
			GameManager.instance.incidentInfo.ShowDispatchers();
			MenuAudio.instance.ButtonClicked();
		}

		public void MouseOut()
		{
		}

		public void MouseOver()
		{
		}

		public void RightMouseButtonClick()
		{
		}
	}
}
