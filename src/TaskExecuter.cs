/*
 * Runs one unit's tasks one at a time, advanced from CustomUpdate on each update tick. Each task
 * becomes a flattened TaskEnumerator, and every tick advances it one step. When it ends, NextTask
 * closes the task and pulls the next one. If the step yields an ITask instead, the running task
 * and its enumerator are suspended on two parallel stacks, and the yielded task runs as a nested
 * task. TryExecuteNextTask resumes a suspended parent before taking anything from the FIFO queue,
 * and raises OnTaskIdle when nothing is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.updates;
using UnityEngine;
using Pathfinding;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.util;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.units;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.math;

public sealed class TaskExecuter : Updatable, IHasTaskExecuter, IFollowable
{
    private ITask currentTask;
    public ITask CurrentTask
    {
        get
        {
            return this.currentTask;
        }
        // OnTaskChanged fires before the field is overwritten, so handlers receive the outgoing
        // task together with the queue as it stands, including when the new value is null.
        private set
        {
            if (this.OnTaskChanged != null)
                this.OnTaskChanged(this.currentTask, this.taskQueue);
            this.currentTask = value;
        }
    }

    /// <summary>
    /// Tracks the currently executing task. Old task, next task.
    /// </summary>
    public event Action<ITask, Queue<ITask>> OnTaskChanged;

    /// <summary>
    /// Pushed together in CustomUpdate and popped together in TryExecuteNextTask, so both stacks
    /// must always have the same depth.
    /// </summary>
    private Stack<ITask> nestedTasks = new Stack<ITask>();
    private Stack<IEnumerator> nestedExecs = new Stack<IEnumerator>();
    private Queue<ITask> taskQueue = new Queue<ITask>();
    /// <summary>
    /// TryExecuteNextTask does nothing while this is true, so NextTask and both abort methods must
    /// clear it before another task can start.
    /// </summary>
    public bool IsExecutingTask { get; private set; }

    private IEnumerator currentExec;
    public event Action OnTaskFinished;
    public event Action OnTaskAborted;
    public event Action OnTaskIdle;
    public float reachDistance = 0.01f;
    /// <summary>
    /// Compared with the squared horizontal distance in IsNearTarget; it is not derived from
    /// reachDistance, so changing one does not update the other.
    /// </summary>
    public float reachDistancePow2 = 0.0001f;

    [SerializeField]
    private Vector3 attachedToNode;

    public Vector3 AttachedToNode
    {
        get { return attachedToNode; }
        set
        {
            // Only store the previous node if it is different - otherwise prevously stored value might be overwritten
            if (!MathUtils.CompareVector3(value, attachedToNode, 0.0001f))
            {
                previousNode = attachedToNode;
            }
            attachedToNode = value;
        }
    }

    [SerializeField]
    private Vector3 previousNode;

    public Vector3 PreviousNode
    {
        get { return previousNode; }
    }

    public float speed, acceleration = 1f, maxSpeed;

    public UpdateCategory defaultUpdateCategory = UpdateCategory.NEVER;


    private TaskQueueVisualization taskQueueVisualization = new TaskQueueVisualization();


    public bool HasAnyTask
    {
        get { return currentTask != null || taskQueue.Count != 0; }
    }

    public Pathfinding.Path myPath;

    public Pathfinding.Path path
    {
        get { return myPath; }
    }


    public bool debugWorkLimit, debug2;

    /// <summary>
    /// Defers to the first other IHasTaskExecuter component on the same GameObject if it is
    /// Updatable, so this executer ticks in step with its owner; otherwise it uses
    /// defaultUpdateCategory.
    /// </summary>
    public override UpdateCategory GetUpdateCategory()
    {
        var siblingExecuter = GetComponents<IHasTaskExecuter>().FirstOrDefault((c) => !(c is TaskExecuter));
        if (siblingExecuter != null && siblingExecuter is Updatable)
        {
            return ((Updatable)siblingExecuter).GetUpdateCategory();
        }
        return defaultUpdateCategory;
    }

    void Start()
    {
        // Unsubscribed again in OnDestroy.
        OnTaskChanged += taskQueueVisualization.RemovePath;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // A disabled unit drops its whole queue, so re-enabling starts idle.
        AbortAllTasks();
    }

    public override void CustomUpdate()
    {
        if (!gameObject.activeInHierarchy) return;
        if (CurrentTask == null) return;
        if (currentExec != null)
        {
            if (!currentExec.MoveNext())
            {
                NextTask();
            }
            else if (currentExec != null)
            {
                var nestedTask = currentExec.Current;
                if (nestedTask is ITask)
                {
                    var task = (ITask)nestedTask;
                    task.TaskStarted();
                    // Example: task A yields task B. A and its enumerator are stored, and B runs.
                    // When B ends, TryExecuteNextTask restores A exactly where it yielded, without
                    // calling A.TaskStarted again.
                    nestedTasks.Push(this.currentTask);
                    nestedExecs.Push(this.currentExec);
                    CurrentTask = task;
                    currentExec = new TaskEnumerator(currentTask).Flatten();
                }
            }
        }

        // Path lines are only drawn while a selected unit's GetTaskExecuter returns this executer;
        // otherwise any existing lines are destroyed.
        if (GameManager.instance != null && GameManager.instance.selectedUnits != null)
        {
            // check if the unit is selected and draw the path
            if (GameManager.instance.selectedUnits.Any((u) => (u != null && u.GetTaskExecuter() == this)))
            {
                taskQueueVisualization.UpdateTaskVisualization(this.taskQueue, currentTask, transform);
            }
            else
            {
                taskQueueVisualization.ClearPath();
            }
        }
    }

    /// <summary>
    /// Looks only at the head of the queue, not the current task, and uses a cast, so subclasses of
    /// T also match.
    /// </summary>
    public bool IsNextTaskOfType<T>() where T : GenericTask
    {
        ITask[] tasks = taskQueue.ToArray();

        if (tasks.Length >= 1)
        {
            T nextTask = tasks[0] as T;

            if (nextTask == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The finished task gets TaskEnded, and the state is reset so TryExecuteNextTask can start a
    /// suspended parent or the next queued task.
    /// </summary>
    void NextTask()
    {
        if (this.CurrentTask != null)
        {
            this.CurrentTask.TaskEnded();
        }
        CurrentTask = null;
        IsExecutingTask = false;
        currentExec = null;
        TryExecuteNextTask();
    }

    /// <summary>
    /// Ignores height. Example: dx 0.006 and dz 0.008 give 0.000036 + 0.000064 = 0.0001, which is
    /// not above the default 0.0001, so the unit counts as arrived.
    /// </summary>
    public bool IsNearTarget(Vector3 position)
    {
        var pos = this.transform.position;
        var dx = pos.x - position.x;
        var dz = pos.z - position.z;
        float dx_pow2 = dx * dx;
        float dz_pow2 = dz * dz;
        return dx_pow2 + dz_pow2 <= reachDistancePow2;
    }

    /// <summary>
    /// Returns the effective speed based on time and acceleration. Once max speed is reached, speed and effective speed are equal.
    /// </summary>
    /// <value>The effective speed.</value>
    public float EffectiveSpeed
    {
        // Reading this property changes speed, so every read accelerates again. Example:
        // acceleration 1, a delta of 0.02, maxSpeed 5 and speed 0 give speed 0.02 and return
        // 0.0004 as this frame's distance.
        get
        {
            speed += (acceleration * TimeController.GameTimeDelta);
            if (speed > maxSpeed)
            {
                speed = maxSpeed;
            }
            float wanted_speed = speed * TimeController.GameTimeDelta;
            return wanted_speed;
        }
    }

    TaskExecuter IFollowable.TaskExecuter => this;

    public bool isPoliceOnIncident { get; set; }

    /// <summary>
    /// The next EffectiveSpeed read then accelerates from a standstill.
    /// </summary>
    public void ResetSpeed()
    {
        speed = 0f;
    }

    /// <summary>
    /// Only raises the event; the queue and current task are left unchanged.
    /// </summary>
    public void OnTaskFinish()
    {
        if (OnTaskFinished != null)
        {
            OnTaskFinished();
        }
    }

    public void OnTaskAbort()
    {
        if (OnTaskAborted != null)
        {
            OnTaskAborted();
        }
    }

    /// <summary>
    /// A running PatrolTask is dropped along with the whole queue, so the new task replaces the
    /// patrol instead of waiting behind it.
    /// </summary>
    public void EnqueueTask(ITask task)
    {
        if (this.currentTask is PatrolTask)
        {
            AbortAllTasks();
        }
        taskQueue.Enqueue(task);
        TryExecuteNextTask();
    }
    
    /// <summary>
    /// Enqueues a task as the first in queue. Current task will be aborted.
    /// </summary>
    /// <param name="task">Task.</param>
    public void EnqueueTaskAsFirst(ITask task)
    {
        // Also drops any suspended parent tasks, while the queue itself is kept.
        AbortCurrentTask();
        var tempList = taskQueue.ToList();
        tempList.Insert(0, task);
        // Queue has no front insertion, so the queue is rebuilt; UpdateTaskVisualization receives
        // the new instance on the next tick.
        taskQueue = new Queue<ITask>(tempList);
        TryExecuteNextTask();
    }
    
    private void TryExecuteNextTask()
    {
        // A suspended parent always takes priority over queued tasks, so a nested task returns to
        // its parent before the queue moves on.
        if (!IsExecutingTask)
        {
            if (nestedTasks.Count > 0)
            {
                CurrentTask = nestedTasks.Pop();
                currentExec = nestedExecs.Pop();
                IsExecutingTask = true;
            }
            else if (taskQueue.Count > 0)
            {
                CurrentTask = taskQueue.Dequeue();
                IsExecutingTask = true;
                CurrentTask.TaskStarted();
                if (CurrentTask != null)
                {
                    currentExec = new TaskEnumerator(CurrentTask).Flatten();
                }
            }
            else
            {
                if (OnTaskIdle != null)
                {
                    OnTaskIdle();
                }
            }
        }
    }

    /// <summary>
    /// Matches the exact runtime type only, so subclasses are not counted, and suspended parent
    /// tasks are not searched.
    /// </summary>
    public bool HasTaskOfType<T>()
    {
        int typeCount = 0;
        foreach (var task in AllTasks())
        {
            if (task.GetType() == typeof(T))
            {
                ++typeCount;
            }
        }
        return typeCount > 0;
    }

    /// <summary>
    /// Calls Abort on every exact-type match but does not remove any of them from the queue or the
    /// current slot here.
    /// </summary>
    public bool AbortByType<T>()
    {
        int typeCount = 0;
        foreach (var task in AllTasks())
        {
            if (task.GetType() == typeof(T))
            {
                task.Abort();
                ++typeCount;
            }
        }

        return typeCount > 0;
    }

    /// <summary>
    /// Yields lazily, the current task first and then the queue in order; nested parents are left
    /// out.
    /// </summary>
    IEnumerable<ITask> AllTasks()
    {
        if (CurrentTask != null)
        {
            yield return CurrentTask;
        }
        foreach (var task in taskQueue)
        {
            yield return task;
        }
    }

    [Obsolete("This method seems to abort all tasks - need to fix it, usage is discouraged")]
    public void AbortCurrentTask()
    {
        // Suspended parents are discarded without being aborted, and no next task is started here;
        // the next EnqueueTask or EnqueueTaskAsFirst will dequeue.
        if (CurrentTask != null)
        {
            CurrentTask.Abort();
        }
        if (nestedExecs != null) {
            nestedExecs.Clear();
        }
        if (nestedTasks != null) {
            nestedTasks.Clear();
        }
        currentExec = null;
        CurrentTask = null;
        IsExecutingTask = false;
    }

    public void AbortAllTasks()
    {
        if (CurrentTask != null)
        {
            CurrentTask.Abort();
        }
        // The queue is emptied before CurrentTask is set to null, so OnTaskChanged passes an empty
        // queue and the visualization's RemovePath clears every line.
        if (taskQueue != null) {
            taskQueue.Clear();
        }
        if (nestedExecs != null) {
            nestedExecs.Clear();
        }
        if (nestedTasks != null) {
            nestedTasks.Clear();
        }
        currentExec = null;
        CurrentTask = null;
        IsExecutingTask = false;
    }

    /// <summary>
    /// This also detaches the visualization's RemovePath handler added in Start.
    /// </summary>
    public void ClearEventState()
    {
        this.OnTaskAborted = null;
        this.OnTaskChanged = null;
        this.OnTaskIdle = null;
        this.OnTaskFinished = null;
    }

    /// <summary>
    /// Aborts the suspended parents but leaves them on the stack, so they are still resumed when
    /// the nested task ends.
    /// </summary>
    public void AbortNestedTasks()
    {
        foreach(var task in nestedTasks)
        {
            task.Abort();
        }
    }

    void OnDestroy()
    {
        OnTaskChanged -= taskQueueVisualization.RemovePath;
        AbortAllTasks();
    }

    public TaskExecuter GetTaskExecuter()
    {
        return this;
    }

    public bool HasTasksQueued()
    {
        return taskQueue.Count > 0;
    }

    Transform IFollowable.transform => this.transform;

}
