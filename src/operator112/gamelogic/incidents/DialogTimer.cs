/*
 * Timer tied to a conversation. Spawn creates a child GameObject whose TaskExecuter waits the
 * configured time, runs ActionOnEnd, then destroys the object. ActionOnEnd hands the inherited
 * actionOnEnd expression to the owning conversation's incident. It does not do so if the timer was
 * deactivated or the conversation chain is missing.
 */
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.updates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class DialogTimer : GenericIncidentElementTemplate
	{
		public float time;
		private GameObject timerObject;
		public bool isActive = true;
		string timerName;

		public DialogTimer() : base() {}

		public void Spawn(Transform parent, calls.Conversation owner, string sceneName, int timerId) {

			// The name combines scene and id, e.g. scene fire and id 2 give incident-timer-fire-2.
			timerName = string.Format("incident-timer-{0}-{1}", sceneName, timerId);
			timerObject = new GameObject(timerName);
			timerObject.transform.SetParent(parent);

			TaskExecuter t = timerObject.AddComponent<TaskExecuter>();
			t.defaultUpdateCategory = UpdateCategory.MAP_UNITS;
			t.EnqueueTask(new WaitTask(time));
			t.EnqueueTask(new CallFunctionTask(() => {
				ActionOnEnd(owner);
			}));
			t.EnqueueTask(new CallFunctionTask(() => {
				if (timerObject != null) {
					GameObject.Destroy(timerObject);
				}
			}));
		}

		public void ActionOnEnd(calls.Conversation owner)
		{
			// Clearing isActive before the wait ends cancels the action, but the queued destroy
			// step still follows.
			if(isActive == false)
			{
				Debug.LogErrorFormat("Timer {0} deactivated", timerName);
				return;
			}
			else if(owner == null)
			{
				Debug.LogWarningFormat("Conversation is null on timer {0} exec", timerName);
			}
			else if(owner.incidentScene == null || owner.incidentScene.incident == null)
			{
				Debug.LogErrorFormat("IncidentScene or incident is null on timer {0} exec", timerName);
			} else
			{
				owner.incidentScene.incident.Exec(owner, owner.incidentScene.incident, actionOnEnd);
			}
		}
	}
}
