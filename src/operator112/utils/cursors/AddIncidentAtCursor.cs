/*
 * Debug cursor that spawns the incident named by incidentID at each right-clicked map point
 * through a coroutine, while it is in the user-input click handlers. Escape removes it from the
 * handlers, and every click callback returns true.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using UnityEngine;
using com.drarezo.operator112.managers_;

namespace com.drarezo.operator112.utils.cursors
{
	public class AddIncidentAtCursor : IMapClickHandler, IUpdatable
	{
		public string incidentID;

		public void CustomUpdate()
		{
			// The Contains check makes Escape a no-op once this cursor is no longer registered.
			if (InputManager.GetKeyDown(KeyCode.Escape) && GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				Debug.Log("Adding incidents by cursor stopped");
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
			// The response object is not kept, so the spawned incident is not read here.
			CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentID, clickPosition, new CoroutineResponse<Incident>()));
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
