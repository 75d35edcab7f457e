using com.drarezo.utilities;
using UnityEngine;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;


namespace com.drarezo.operator112.gamelogic.tasks
{
	public static class BaseOnsiteTaskHelper
	{
		/// <summary>
		/// Spawns a work marker, parents it to the item's object or, without one, to the scene,
		/// then registers it with the scene.
		/// </summary>
		public static OnsiteWork CreateOnsiteWork(OnsiteItemObject itemObject, WorkType workType, float startingWork)
		{
			var workGO = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("OnsiteWork");

			var work = workGO.GetComponent<OnsiteWork>();

			Vector3 workLocalPosition;

			if (itemObject.GO != null)
			{
#region attach work GO to onsite item

				//	↓ onsite item (parent)
				//		↓ onsite work (child, this object)
				//
				// - onsite work is a child of the onsite item
				// - local position is (0, 4, 0)

				work.transform.SetParent(itemObject.GO.transform, false);

				// Sits 4 units above the item so the marker clears the item's model.
				work.transform.localPosition = new Vector3(0, 4f, 0);

				// This branch passes the item object's own local position, not the work marker's.
				workLocalPosition = itemObject.GO.transform.localPosition;

#endregion
			}
			else
			{
#region attach work GO to onsite banner

				//	↓ onsite scene (parent)
				//		↓ onsite work (child, this object)
				//
				// - onsite work is a child of the onsite scene
				// - local position is the item's local position shifted by 1.75 on Z axis

				work.transform.SetParent(itemObject.onsiteScene.transform, false);

				// Without an item object the marker is placed on the scene beside the item, offset
				// 1.75 on Z.
				work.transform.localPosition = new Vector3(
					itemObject.LocalPosition.x,
					itemObject.LocalPosition.y,
					itemObject.LocalPosition.z + 1.75f);

				workLocalPosition = work.transform.localPosition;

#endregion
			}

			// Reset after parenting so the marker does not inherit the parent's scale.
			work.transform.localScale = Vector3.one;

			work.Initialize(workType, startingWork, itemObject, workLocalPosition);

			itemObject.onsiteScene.AddOnsiteWork(work);

			return work;
		}
	}
}
