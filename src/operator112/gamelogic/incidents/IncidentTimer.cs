/*
 * Scene timer. Spawn builds a named child GameObject whose TaskExecuter, on the onsite scene
 * update category, waits time, calls ActionOnEnd and then destroys the object. ActionOnEnd passes
 * actionOnEnd to the scene's incident only when owner, scene and incident exist and the timer is
 * active.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.updates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentTimer : IncidentElementBase
	{
		public float time;
		private GameObject timerObject;
		string timerName;

		public IncidentTimer() : base() {}

		public void Spawn( Transform parent, Scene owner, IncidentScene scene, string sceneName, int timerId) {

			timerName = string.Format("incident-timer-{0}-{1}", sceneName, timerId);
			timerObject = new GameObject(timerName);
			timerObject.transform.SetParent(parent);

			TaskExecuter t = timerObject.AddComponent<TaskExecuter>();
			t.defaultUpdateCategory = UpdateCategory.ONSITE_SCENE;
			t.EnqueueTask(new WaitTask(time));
			t.EnqueueTask(new CallFunctionTask(() => {
				ActionOnEnd(owner, scene);
			}));
			t.EnqueueTask(new CallFunctionTask(() => {
				if (timerObject != null) {
					GameObject.Destroy(timerObject);
				}
			}));
		}

		public void ActionOnEnd(Scene owner, IncidentScene scene)
		{
			if(owner == null)
			{
				Debug.LogWarningFormat("Scene is null on timer {0} exec", timerName);
			}
			else if(scene == null || scene.incident == null)
			{
				Debug.LogErrorFormat("IncidentScene or incident is null on timer {0} exec", timerName);
			}
			else if(isActive)
			{
				// Unlike the missing-reference cases, an inactive timer is skipped without any
				// log.
				scene.incident.Exec(owner, scene, actionOnEnd);
			}
		}
	}
}
