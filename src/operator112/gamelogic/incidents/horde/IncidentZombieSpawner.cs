/*
 * Sets up zombie spawning for an incident scene: it creates a child GameObject named after the
 * scene's incident id and registers itself as the scene's zombieSpawner. A TaskExecuter on that
 * object, updated in the on-site scene category, is given a new ZombieSpawnerTask for the scene's
 * on-site view and horde.
 */
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.horde
{
	public class IncidentZombieSpawner : IncidentElementBase
	{
		private GameObject spanwerObject;
		private string spawnerName;

		/// <summary>
		/// The task running on the executer, kept so other code can reach it.
		/// </summary>
		public ZombieSpawnerTask task;

		public IncidentZombieSpawner(Scene owner, SceneHorde horde)
		{
			spawnerName = string.Format("zombie-spawner-{0}", owner.IncidentScene.id);
			spanwerObject = new GameObject(spawnerName);
			spanwerObject.transform.SetParent(owner.transform);
			owner.zombieSpawner = this;
			var executer = spanwerObject.AddComponent<TaskExecuter>();
			executer.defaultUpdateCategory = updates.UpdateCategory.ONSITE_SCENE;
			task = new ZombieSpawnerTask(owner.Onsite, horde);
			executer.EnqueueTask(task);
		}
	}
}
