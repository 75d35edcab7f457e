/*
 * Lists incident scenes using the SceneListTag prefab and turns off the base list view's wait-time
 * element updates.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;

namespace com.drarezo.operator112.UI.ingame
{
	public class SceneList : ListView<Scene, SceneListTag>
	{
		public SceneList() : base()
		{
			PrefabName = "SceneListTag";
		}

		protected override bool CanWaitTimeUpdateElement()
		{
			return false;
		}
	}
}
