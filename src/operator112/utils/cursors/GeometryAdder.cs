/*
 * Debug cursor that instantiates a copy of the given prefab at each right-clicked map point,
 * naming the copies added-object-1, added-object-2 and so on. Escape removes it from the click
 * handlers.
 */
using System;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.updates;
using UnityEngine;

namespace com.drarezo.operator112.utils.cursors
{
	public class GeometryAdder : IMapClickHandler, IUpdatable
	{
		private GameObject Prefab;
		/// <summary>
		/// The counter is kept per GeometryAdder instance and post-incremented, so the first copy
		/// gets 1.
		/// </summary>
		private int counter = 1;

		public GeometryAdder(GameObject Prefab)
		{
			this.Prefab = Prefab;
		}

		public void CustomUpdate()
		{
			if (InputManager.GetKeyDown(KeyCode.Escape) && GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				Debug.Log("GeometryAdder cursors stopped");
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
            // Copies are not tracked here, so removing the cursor leaves them in the scene.
            var go = UnityEngine.Object.Instantiate(Prefab);
            go.name = string.Format("added-object-{0}", counter++);
            go.transform.position = clickPosition;
            Debug.LogFormat("Added geometry: {0}", go.name);
			return true;
		}

		public bool OnRightDoubleClick()
		{
			return true;
		}

		public bool OnLeftClick(Vector3 clickPosition)
		{
			return true;
		}

		public bool OnLeftDoubleClick()
		{
			return true;
		}
	}
}
