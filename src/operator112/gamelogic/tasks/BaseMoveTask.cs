/*
 * Base for move tasks that walk a task executer along a series of points. Each frame has a
 * distance budget, so several close points can be passed in one frame. Subclasses supply the
 * points through GetTarget and the speed through GetSpeed, and hand over new paths with
 * UpdatePath. UpdatePath can redraw the line and records how similar the new path is to the last
 * one. Every task joins a static list and a per-executer dictionary in its constructor and leaves
 * both on end, abort or arrival, so a second task for the same executer removes the first one's
 * line. Drawn lines follow the executer each frame, and their width follows camera zoom.
 */
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.pathfinding;
using UnityEngine;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.tasks
{
    using Path = IEnumerable<Vector3>;

    public abstract class BaseMoveTask : GenericTask
    {
        /// <summary>
        /// These are the static registries: every live task, and the latest task for each executer.
        /// </summary>
        private static List<BaseMoveTask> listAllBaseMoveTask = new List<BaseMoveTask>();
        private static Dictionary<TaskExecuter, BaseMoveTask> dictionaryTaskExecuterBaseMoveTask = new Dictionary<TaskExecuter, BaseMoveTask>();


        /// <summary>
        /// Empties both registries and replaces them with new ones, so callers still holding the
        /// old collections stop seeing new tasks.
        /// </summary>
        public static void CleanStatic()
        {
            listAllBaseMoveTask.Clear();
            dictionaryTaskExecuterBaseMoveTask.Clear();
            listAllBaseMoveTask = new List<BaseMoveTask>();
            dictionaryTaskExecuterBaseMoveTask = new Dictionary<TaskExecuter, BaseMoveTask>();
        }
        /// <summary>
        /// Expects both registries to be empty already; if they are not, it logs the count and then
        /// clears them.
        /// </summary>
        public static void ClearList()
        {
            if (listAllBaseMoveTask.Count > 0)
            {
                Debug.LogError("BAseMoveTAsk shoud have empty List listAllBaseMoveTask.Count=" + listAllBaseMoveTask.Count);
            }
            listAllBaseMoveTask.Clear();
            dictionaryTaskExecuterBaseMoveTask.Clear();
        }
        public static void UpdateLines()
        {
        }

        /// <summary>
        /// True when the point is in front of the camera (viewport z above 0) and its viewport x
        /// and y lie inside the unit rectangle.
        /// </summary>
        private static bool CameraCanSeePoint(Camera camera, Vector3 point)
        {
            var viewportPoint = camera.WorldToViewportPoint(point);
            return viewportPoint.z > 0 && new Rect(0, 0, 1, 1).Contains(viewportPoint);
        }

        /// <summary>
        /// Fraction of matching points between the last two drawn paths, set by CalculateSameness;
        /// it starts at 1.
        /// </summary>
        private float sameness = 1;
        private const float SAMENESS_THRESHOLD = 0.9f;

        protected TaskExecuter taskExecuter;
        protected IEnumerable<Vector3> MyPath;
        private List<Vector3> path;
        private List<Vector3> lastPath;
        private float distToGo;
        protected bool drawLine;
        private bool moving = false;
        protected Vector3 currentTarget;
        private bool aborted;
        private static float timeLastUpdateLines;
        protected bool redraw3d;
        /// <summary>
        /// Holds the creation stack trace when the dev config flag is on; otherwise it stays empty.
        /// </summary>
        private string createBy = string.Empty;

        public BaseMoveTask(IHasTaskExecuter taskExecuter, bool drawLine = true, System.Action onTargetReach = null)
        {
            if(Singleton<Config>.instance.devConfig.optimizationConfig.coptyStackTraceBaseMoveTask)
            {
                try
                {
                    createBy = System.Environment.StackTrace;
                }
                catch
                {
                    Debug.LogError("BaseMoveTask try Catch createBy = Environment.StackTrace;");
                }
              
            }

            // Each constructed task stays in this list until TaskEnded, Abort or arrival removes
            // it.
            listAllBaseMoveTask.Add(this);
            this.taskExecuter = taskExecuter.GetTaskExecuter();
            this.drawLine = drawLine;

            // The TaskExecuter property reads the field assigned just above, so this check must
            // come after it. If an earlier task for the same executer draws a line, that line is
            // removed, and then this task takes its slot.
            if (dictionaryTaskExecuterBaseMoveTask.ContainsKey(TaskExecuter) && dictionaryTaskExecuterBaseMoveTask[this.taskExecuter].drawLine)
            {
                dictionaryTaskExecuterBaseMoveTask[this.taskExecuter].DestroyLine(true);
            }
            dictionaryTaskExecuterBaseMoveTask[this.taskExecuter] = this;

        }

        public TaskExecuter TaskExecuter
        {
            get
            {
                return taskExecuter;
            }
        }

        public List<PathLineFactory.PathLine> PathLines
        {
            get
            {
                return pathLines;
            }
        }

        public static List<BaseMoveTask> ListAllBaseMoveTask
        {
            get
            {
                return listAllBaseMoveTask;
            }
        }


        /// <summary>
        /// Called with currentTarget before every step. The loop runs while this returns a value,
        /// but it moves toward the field currentTarget, not the returned value.
        /// </summary>
        protected abstract Vector3? GetTarget(Vector3 targetPos);

        protected List<PathLineFactory.PathLine> pathLines = new List<PathLineFactory.PathLine>();

        public static bool ImpulsesVisible = true;

        /// <summary>
        /// Unregisters from both registries; if the line was moved during the run, both redraw
        /// counters are bumped.
        /// </summary>
        public override void TaskEnded()
        {
            base.TaskEnded();
            if(redraw3d)
            {
                redrawRemoveBeforeDraw++;
                redrawRemoveBeforeDraw2++;
            }
            listAllBaseMoveTask.Remove(this);
            dictionaryTaskExecuterBaseMoveTask.Remove(taskExecuter);
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription however often this
        /// runs.
        /// </summary>
        public override void TaskStarted()
        {
            base.TaskStarted();
            if (drawLine)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }

        }

        public override System.Collections.IEnumerator Execute()
        {
            if (drawLine)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }

            moving = true;

            // The budget is a distance per frame and is not scaled by a time delta.
            distToGo = GetSpeed();
            if (drawLine)
            {
                DestroyLine(false);
                DrawPath();
                ChangePathColor();
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }

            var count = 0;


            // With speed 1, a target 0.4 away is reached with 0.6 left, so the loop asks for the
            // next target in the same frame. If that target is 2 away, the unit moves 0.6,
            // MoveToBy returns 0 and the frame ends.
            while ((GetTarget(currentTarget)).HasValue)
            {


                // Set to the point being approached, not to the last point reached.
                taskExecuter.AttachedToNode = currentTarget;

                distToGo = MoveToBy(currentTarget, distToGo, taskExecuter.transform);

                if (drawLine)
                {
                    // The last point of each line moves to the executer's x and z while keeping
                    // the line's height, so the line shortens from the unit's end.
                    foreach (PathLineFactory.PathLine pathLine in pathLines)
                    {
                        if (pathLine.lineRender.positionCount > 0)
                        {
                            var newP = new Vector3(taskExecuter.transform.position.x,
                                           pathLine.lineRender.GetPosition(pathLine.lineRender.positionCount - 1).y,
                                           taskExecuter.transform.position.z);

                            if (pathLine.lineRender.GetPosition(pathLine.lineRender.positionCount - 1) != newP)
                            {
                                pathLine.lineRender.SetPosition(pathLine.lineRender.positionCount - 1, newP);


                                if (redraw3d)
                                {
                                    redrawRemoveBeforeDraw2++;
                                }
                                redraw3d = true;
                            }

                        }
                    }
                }


                // Only an exhausted budget yields; any leftover distance is spent on the next
                // target in the same frame.
                if (distToGo <= 0)
                {
                    distToGo = GetSpeed();
                    count = 0;
                    yield return null;
                }

                // Zero-length steps leave the budget untouched, so a run of targets at the unit's
                // own position would never yield. After 1000 such iterations a frame is forced.
                count++;
                if (count > 1000)
                {
                    Debug.LogError("waiting frame preventym crash?");
                    count = 0;
                    yield return null;
                }
            }
            // Arrival finishes the executer's task and removes the line before the task
            // unregisters.
            TargetReached();


            listAllBaseMoveTask.Remove(this);
            dictionaryTaskExecuterBaseMoveTask.Remove(taskExecuter);
           
            if (drawLine)
            {
                DestroyLine(true);
            }

        }

        /// <summary>
        /// Returns the per-frame distance budget; subclasses may override it.
        /// </summary>
        protected virtual float GetSpeed()
        {
            return taskExecuter.EffectiveSpeed;
        }

        /// <summary>
        /// Needs at least two points. It works on a fresh copy of MyPath with the executer's
        /// position put first, at the last point's height, so a 3-point path draws 4 points. The
        /// type name is chosen by runtime type with the first match winning, and the line is
        /// created only when drawLines2 is on.
        /// </summary>
        private void DrawPath()
        {

            if (MyPath.Count() < 2)
                return;

            // ToList builds a new list each time, which lets lastPath keep the previous path
            // unchanged.
            path = MyPath.ToList();

            var start = new Vector3(taskExecuter.transform.position.x, path.Last().y, taskExecuter.transform.position.z);
            path.Insert(0, start);

            if (Singleton<Config>.instance.devConfig.optimizationConfig.drawLines2)
            {
                var typeName = "BaseMoveTaskLine";

                if (this is MoveOnRunnersPathTask)
                {
                    typeName = "MoveOnRunnersPathTask";
                }
                else if (this is OnsiteFollowTask)
                {
                    typeName = "OnsiteFollowTask";
                }
                else if (this is PathMoveTask<Vector3>)
                {
                    typeName = "PathMoveTask<Vector3>";
                }
                else if (this is PathMoveTask<MapMoveTask.MaybeGraphNode>)
                {
                    typeName = "PathMoveTask<MapMoveTask.MaybeGraphNode>>";
                }
                else if (this is PathMoveTask<Pathfinding.GraphNode>)
                {
                    typeName = "PathMoveTask<Pathfinding.GraphNode>";
                }
                else if (this is Vector3MoveTask)
                {
                    typeName = "Vector3MoveTask";
                }
                else if (this is GraphMoveTask)
                {
                    typeName = "GraphMoveTask";
                }

                pathLines.Add(PathLineFactory.CreateLine(path, typeName,
                                                          PathLineFactory.PathLineType.OUTER, taskExecuter.transform));
            }
            ChangeLineWidth(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
        }

        /// <summary>
        /// Unsubscribes from zoom and removes lines backwards so indices stay valid. Endings go
        /// back to PrefabsDatabase and renderers are destroyed. Finally, PathLineHolder's entry for
        /// this executer is cleared.
        /// </summary>
        private void DestroyLine(bool destroyImpulse)
        {
            if (MonoBehaviourSingleton<CameraManager>.instance != null)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
            }

            for (int i = pathLines.Count - 1; i >= 0; i--)
            {
                if (pathLines[i].lineEnding != null)
                {
                    PrefabsDatabase.Despawn(pathLines[i].lineEnding);
                }
                MonoBehaviour.Destroy(pathLines[i].lineRender.gameObject);
                pathLines.Remove(pathLines[i]);
            }


            MonoBehaviourSingleton<PathLineHolder>.instance.DeletePathLine(taskExecuter.transform);
            pathLines.Clear();

        }

        /// <summary>
        /// Returns the unused budget. Budget 1 at distance 0.4 snaps to the point and returns 0.6;
        /// budget 0.6 at distance 2 moves 0.6 and returns 0.
        /// </summary>
        private float MoveToBy(Vector3 where, float by, Transform transformToMove)
        {
            float distBetween = Vector3.Distance(transformToMove.position, where);
            if (by >= distBetween)
            {
                transformToMove.position = where;
                return by - distBetween;
            }
            transformToMove.transform.position = Vector3.MoveTowards(transformToMove.transform.position, where, by);
            return 0;
        }

        private void TargetReached()
        {
            moving = false;
            taskExecuter.OnTaskFinish();
            if (drawLine)
            {
                DestroyLine(true);
            }
        }

        /// <summary>
        /// Marks the task aborted so that later UpdatePath calls only clear lines. It then tells
        /// the executer, unregisters from both registries and removes the line.
        /// </summary>
        public override void Abort()
        {
            aborted = true;
            taskExecuter.OnTaskAbort();


            if(redraw3d)
            {
                redrawRemoveBeforeDraw++;
                redrawRemoveBeforeDraw2++;
            }
            listAllBaseMoveTask.Remove(this);
            dictionaryTaskExecuterBaseMoveTask.Remove(taskExecuter);

            if (drawLine)
            {
                DestroyLine(true);
            }
        }

        /// <summary>
        /// Zoom width tuning: a1 is the width at camera height 0 and a2 the width at height a3 and
        /// above. They are public statics, so they can be changed at runtime.
        /// </summary>
        public static float a1 = 0.01f;
        public static float a2 = 0.3f;
        public static float a3 = 21f;
        public static float a4 = 7f;
        public static float a5 = 3;
        /// <summary>
        /// Both counters are bumped when a moved line's task ends or aborts; the second is also
        /// bumped each time an already moved line is moved again.
        /// </summary>
        public static int redrawRemoveBeforeDraw = 0;
        public static int redrawRemoveBeforeDraw2 = 0;

        /// <summary>
        /// PathLineFactory's lines follow the camera height from 0 to maxCameraHeight, the top of
        /// the 0.3-41 range its widths are remapped over: the width grows like this task's own line,
        /// and the texture repeats less often as the line widens.
        /// </summary>
        public static float PathSmallMinWidth = 0.01f;
        public static float PathSmallMaxWidth = 0.3f;
        public static float PathTexturemMinZoom = 10f;
        public static float PathTexturemMaxZoom = 1f;
        public static float maxCameraHeight = 41f;

        private void ChangeLineWidth(float cameraDistance)
        {
            // Mathf.Lerp clamps its factor, so the width rises from 0.01 at height 0 to 0.3 at
            // height 21 and stays there. Height 10.5 gives 0.155.
            var lineWith = Mathf.Lerp(a1, a2,
                (cameraDistance) / a3);
            foreach (PathLineFactory.PathLine pathLine in pathLines)
            {
                pathLine.lineRender.startWidth = lineWith;
                pathLine.lineRender.endWidth = lineWith;
            }
        }

        /// <summary>
        /// Highlights this task's line when any selected unit uses the same executer transform.
        /// </summary>
        private void ChangePathColor()
        {
            var selectedUnits = MonoBehaviourSingleton<GameManager>.instance.selectedUnits;
            for (var i = 0; i < selectedUnits.Count; i++)
            {
                if (selectedUnits[i].GetTaskExecuter().transform == taskExecuter.transform)
                {
                    MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(taskExecuter.transform, true, false);
                }
            }
        }

        /// <summary>
        /// After Abort, this only clears lines. Otherwise it stores the path, redraws if drawing is
        /// on, and compares the result with the previously drawn path.
        /// </summary>
        public void UpdatePath(Path newPath)
        {
            if (aborted)
            {
                Debug.Log("prventym error lines");
                DestroyLine(false);
                return;
            }
            MyPath = newPath;


            if (drawLine)
            {
                DestroyLine(false);
                DrawPath();
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }
            CalculateSameness();
            // lastPath takes the list DrawPath just built; the next draw replaces that list rather
            // than editing it.
            lastPath = path;
        }

        /// <summary>
        /// Compares points index by index up to the length of the shorter list, counting pairs
        /// closer than 0.5. With an old path of 4 points and a new one of 5, where 3 of the first 4
        /// match, sameness is 0.75. If either list is empty, the count is 0 and 0/0 gives NaN for
        /// floats.
        /// </summary>
        private void CalculateSameness()
        {
            if (lastPath == null)
            {
                return;
            }
            var count = Mathf.Min(lastPath.Count, path.Count);
            var totalSame = 0f;
            for (int i = 0; i < count; i++)
            {
                if (Vector3.Distance(lastPath[i], path[i]) < 0.5f)
                {
                    totalSame++;
                }
            }
            this.sameness = totalSame / count;


        }
    }
}
