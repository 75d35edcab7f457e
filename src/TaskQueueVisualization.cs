using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.utilities.math;
using com.drarezo.utilities.pathfinding;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.cameras;
internal class TaskQueueVisualization
{

    private Queue<ITask> taskQueue;
    private ITaskWithDestination[] tasksWithDestination;
    private Dictionary<ITaskWithDestination, PathLineFactory.PathLine> pathLines = new Dictionary<ITaskWithDestination, PathLineFactory.PathLine>();
    private Transform owner;
    private ITaskWithDestination current;
    private bool isPathUpdating;

    // This method is called every fame if the unit is marked as selected
    public void UpdateTaskVisualization(Queue<ITask> currentTaskQueue, ITask currentTask, Transform owner)
    {
        this.taskQueue = currentTaskQueue;
        this.owner = owner;

        // check if settings allow drawing task paths
        if (!Singleton<Config>.instance.devConfig.game.drawTaskQueue)
        {
            return;
        }

        // The zoom handler stays subscribed only while the queue holds tasks, and isPathUpdating
        // keeps it from being added or removed twice.
        if (taskQueue.Count > 0)
        {
            // dont register event twice
            if (!isPathUpdating)
            {
                isPathUpdating = true;
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += UpdatePathsWidth;
            }

            this.current = currentTask as ITaskWithDestination;

            // get all elements in task queue that are of type GenericTaskWithDestination
            tasksWithDestination = taskQueue.Where(t => t is ITaskWithDestination)?.Cast<ITaskWithDestination>()?.ToArray();
            int oldCount = pathLines.Count;

            // This local copy takes precedence over the field, so the lambdas and calls below use
            // this update's current task.
            var current = this.current;

            // get all elements with destination which don't have a path to be drawn (idle fighter unit)
            RemovePaths(tasksWithDestination.Where(t => !t.ShouldDrawPath()));

            // only select destinations which should be drawn
            tasksWithDestination = tasksWithDestination.Where(t => t.ShouldDrawPath()).ToArray();

            // when we remove the path, the we update all existing paths again
            if (pathLines.Count != oldCount)
            {
                UpdatePath(tasksWithDestination, current);
            }

            for (int i = 0; i < tasksWithDestination.Length; ++i)
            {
                ITaskWithDestination task = tasksWithDestination[i];

                // Index 0 connects the current task to the first queued task; when the current
                // task has no destination, DrawPath skips that line.
                if (i == 0)
                {
                    DrawPath(current, task);
                }

                if (tasksWithDestination.Length > i + 1)
                {
                    ITaskWithDestination nextTask = tasksWithDestination[i + 1];
                    DrawPath(task, nextTask);
                }
            }
        }
        else
        {
            // dont unregister event twice
            if (!isPathUpdating)
            {
                return;
            }
            isPathUpdating = false;
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= UpdatePathsWidth;
        }
    }

    // draws path from a task to a task
    private void DrawPath(ITaskWithDestination fromTask, ITaskWithDestination toTask)
    {
        if (fromTask == null)
        {
            return;
        }

        // check if the fromTask already has a path
        if (!pathLines.ContainsKey(fromTask))
        {
            // create pathline
            bool shouldDrawPath = false;

            Vector3 fromDestination = fromTask.GetDestination(),
                    toDestination = toTask.GetDestination();

            // check if the task has a valid any destination (is not a node)
            if (fromDestination != toDestination)
            {
                shouldDrawPath = true;
            }

            if (shouldDrawPath)
            {
                PathLineFactory.PathLine pathLine;

                var points = new List<Vector3>();
                points.Add(fromDestination);
                points.Add(toDestination);

                pathLine = PathLineFactory.CreateLine(points, "TaskQueue", PathLineFactory.PathLineType.TASK, owner, false);

                pathLines.Add(fromTask, pathLine);

                UpdatePathWidth(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.CurrentCameraDistance, pathLine);

            }
        }
        else
        {
            UpdatePath(fromTask, toTask);
        }
    }

    //update next path element
    private void UpdatePath(ITaskWithDestination current, ITaskWithDestination nextTask)
    {
        // Only tasks that can move need their endpoints rewritten; a line between two fixed tasks
        // is left as it was drawn.
        if (nextTask.CanMove() || current.CanMove())
        {
            pathLines[current].lineRender.SetPosition(0, current.GetDestination());
            pathLines[current].lineRender.SetPosition(1, nextTask.GetDestination());
            pathLines[current].lineEnding.transform.position = nextTask.GetDestination();
        }
    }

    /// <summary>
    /// Removes all the paths leading to elements in tasksToRemove
    /// </summary>
    /// <param name="tasksToRemove">Tasks to remove.</param>
    private void RemovePaths(IEnumerable<ITaskWithDestination> tasksToRemove)
    {
        foreach (var task in tasksToRemove)
        {
            RemovePath(task, taskQueue);
        }
    }

    private void UpdatePath(ITaskWithDestination[] taskWithDestinations, ITaskWithDestination currentTask)
    {
        for (int i = 0; i < taskWithDestinations.Length; ++i)
        {
            // This follows the same chain as the drawing loop, with the current task first and
            // then each queued task leading to the next.
            var from = i == 0 ? currentTask : taskWithDestinations[i - 1];
            var to = taskWithDestinations[i];

            if (from != null && pathLines.ContainsKey(from))
            {
                pathLines[from].lineRender.SetPosition(0, from.GetDestination());
                pathLines[from].lineRender.SetPosition(1, to.GetDestination());
                pathLines[from].lineEnding.transform.position = to.GetDestination();
                pathLines[from].lineRender.sortingLayerID = 15;
            }
        }
    }

    //remove a path to task
    public void RemovePath(ITask oldTask, Queue<ITask> currentTaskQueue)
    {
        // An empty queue means there are no lines left to show, so all of them are destroyed.
        if (currentTaskQueue.Count == 0)
        {
            ClearPath();
            return;
        }

        var task = oldTask as ITaskWithDestination;

        // edge case where the task is the last element in the list - the last element always has current as its destination
        if (pathLines.Count == 1)
        {
            task = current;
        }

        if (task != null && pathLines.ContainsKey(task))
        {
            Object.Destroy(pathLines[task].lineRender.gameObject);
            pathLines.Remove(task);
        }
    }

    private static readonly int Width = Shader.PropertyToID("_Width");

    private void UpdatePathsWidth(float cameraDistance)
    {
        // Scale factor for all lines - to look neat
        float scaling = MathUtils.Remap(
            cameraDistance,
            0.3f, 41f,
            0.1f, 1f
        );

        var cameraFar = cameraDistance > 20f;

        foreach (var line in pathLines.Values)
        {
            SelectAndSetPathLineWidth(line, scaling, cameraFar);
        }
    }

    private void UpdatePathWidth(float cameraDistance, PathLineFactory.PathLine pathLine)
    {
        // Scale factor for all lines - to look neat
        float scaling = MathUtils.Remap(
            cameraDistance,
            0.3f, 41f,
            0.1f, 1f
        );

        var cameraFar = cameraDistance > 20f;

        if (pathLine != null)
        {
            SelectAndSetPathLineWidth(pathLine, scaling, cameraFar);
        }
    }

    private void SelectAndSetPathLineWidth(PathLineFactory.PathLine pathLine, float width, bool cameraFar)
    {
    }

    private void SetPathLineWidth(PathLineFactory.PathLine pathLine, float width)
    {
    }

    public void ClearPath()
    {
        if (pathLines.Count <= 0)
        {
            return;
        }

        // Destroying a line's GameObject does not remove it from the dictionary, so the dictionary
        // is cleared afterwards to drop the stale entries.
        foreach (var pathline in pathLines)
        {
            Object.Destroy(pathline.Value.lineRender.gameObject);
        }

        pathLines.Clear();
    }
}
