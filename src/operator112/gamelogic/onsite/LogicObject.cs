/*
 * Wraps one scene GameObject as a game-logic object that can be given tasks, moved to a pool and
 * switched between solid and pushable physics. The constructor takes the Animator, TaskExecuter,
 * Collider and Rigidbody from the GameObject, makes the collider solid and the body kinematic, and
 * subscribes ActivateCollider to the executer's OnTaskFinished event. From then on every finished
 * task makes the collider solid again. SetStatic switches the physics state, and the switch back
 * to kinematic waits one second in a coroutine run on the TaskExecuter. When the GameObject is
 * despawned, its positions are cached so Position and LocalPosition still return values.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TaskExecuter))]
    public abstract class LogicObject : IOnsiteObject, IHasTaskExecuter, IHasOnsitePrefab
    {
        public OnsiteScene onsiteScene;
        private GameObject go;
        private TaskExecuter taskExecuter;
        private Animator animator;
        private Vector3 position;
        private Vector3 localPosition;
        public bool hideAfterMovingToPool = false;

        public abstract bool Active { get; }
        public abstract void SetActive(bool active);
        public abstract void DespawnFromOnSite();
        public abstract string GetNameForPool();

        /// <summary>
        /// go must carry a TaskExecuter and a Collider, because the event subscription and
        /// ActivateCollider use them without a null check; Animator and Rigidbody may be missing.
        /// </summary>
        public LogicObject(OnsiteScene onsiteScene, GameObject go)
        {
            this.onsiteScene = onsiteScene;
            this.go = go;
            this.animator = go.GetComponent<Animator>();
            taskExecuter = go.GetComponent<TaskExecuter>();
            Collider = go.GetComponent<Collider>();
            if (Collider != null)
            {
                Collider.enabled = true;
                Collider.isTrigger = false;
            }
            Rigidbody = go.GetComponent<Rigidbody>();
            if (Rigidbody != null)
            {
                // Speculative continuous detection is the Unity mode that also applies while the
                // body is kinematic, so it stays in effect across SetStatic switches.
                Rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                Rigidbody.isKinematic = true;
            }

            ActivateCollider();

            // Every finished task clears trigger mode set by SetStatic(false), but it leaves the
            // Rigidbody non-kinematic. ClearState removes this handler.
            taskExecuter.OnTaskFinished += ActivateCollider;
        }

        public Collider Collider
        {
            get; private set;
        }

        public Rigidbody Rigidbody
        {
            get; private set;
        }

        public void SetStatic(bool isStatic)
        {
            // Stops the wait started by an earlier call, so it cannot turn the body kinematic later.
            if (turnRigidBodyRoutine != null)
                taskExecuter.StopCoroutine(turnRigidBodyRoutine);
            turnRigidBodyRoutine = null;
            // Static means the collider becomes solid at once, and the body becomes kinematic one
            // second later through WaitAndTurnRigidBody.
            if (isStatic)
            {
                Collider.isTrigger = false;

                // Unity cannot start a coroutine on an inactive GameObject. In that case the body
                // stays non-kinematic until a later SetStatic call.
                if (taskExecuter.gameObject.activeSelf)
                    turnRigidBodyRoutine = taskExecuter.StartCoroutine(WaitAndTurnRigidBody());
            }
            else
            {
                Collider.isTrigger = true;
                Rigidbody.isKinematic = false;
            }
        }

        /// <summary>
        /// Reuses the single waitFor instance, so every call waits the same one second before
        /// making the body kinematic again.
        /// </summary>
        public IEnumerator WaitAndTurnRigidBody()
        {
            yield return waitFor;
            Rigidbody.isKinematic = true;
        }

        /// <summary>
        /// Reads the live transform while go is attached. After GameObjectDespawned, it returns the
        /// position cached at despawn.
        /// </summary>
        public Vector3 Position
        {
            get {
                if (go != null)
                {
                    return go.transform.position;
                }
                return position;
            }
        }

        public Vector3 LocalPosition
        {
            get
            {
                if (go != null)
                {
                    return go.transform.localPosition;
                }
                return localPosition;
            }
        }

        public GameObject GO
        {
            get { return go; }
        }

        public TaskExecuter GetTaskExecuter()
        {
            return taskExecuter;
        }

        public void AbortAllTasks()
        {
            taskExecuter.AbortAllTasks();
        }

        public void ClearTaskEventsState()
        {
            taskExecuter.ClearEventState();
        }

        public void AbortByType<T>()
        {
            taskExecuter.AbortByType<T>();
        }

        public ITask CurrentTask
        {
            get { return taskExecuter.CurrentTask; }
        }

        /// <summary>
        /// A FindWorkTask is dropped only when the current task is also a FindWorkTask and nothing
        /// is queued. If other tasks are queued behind it, the new one is still enqueued.
        /// </summary>
        public void EnqueueTask(ITask task)
        {
            if (task is FindWorkTask && taskExecuter.CurrentTask is FindWorkTask)
            {
                if (!taskExecuter.HasTasksQueued())
                {
                    return;
                }
            }

            taskExecuter.EnqueueTask(task);
        }

        /// <summary>
        /// Also serves as the OnTaskFinished handler subscribed in the constructor.
        /// </summary>
        public void ActivateCollider()
        {
            Collider.isTrigger = false;
        }

        public Animator Animator
        {
            get { return animator; }
        }

        private List<Vector3> workingSpots = new List<Vector3>();
        private WaitForSeconds waitFor = new WaitForSeconds(1.0f);//the time to wait before the rigidbody turns kinematic again
        /// <summary>
        /// Handle of the pending WaitAndTurnRigidBody coroutine, kept so that SetStatic can stop
        /// it; null when none is pending.
        /// </summary>
        private Coroutine turnRigidBodyRoutine;

        #region state dispose

        /// <summary>
        /// An override that does not call this base method leaves ActivateCollider subscribed to
        /// the TaskExecuter.
        /// </summary>
        public virtual void ClearState()
        {
            taskExecuter.OnTaskFinished -= ActivateCollider;
        }

        #endregion

        /// <summary>
        /// Calls for other GameObjects are ignored. Both positions are saved before go is cleared,
        /// so the position properties keep answering.
        /// </summary>
        public void GameObjectDespawned(GameObject gameObject)
        {
            if (go == gameObject)
            {
                localPosition = gameObject.transform.localPosition;
                position = gameObject.transform.position;
                go = null;
            }
        }

    }

}
