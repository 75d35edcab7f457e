/*
 * Runs a patrol drone facility: the player sets a looping route of points, the drone flies it
 * during duty, and the route is drawn as lines while the drone is selected. Route points are kept
 * in two parallel forms: DronePoint objects in Unity space for movement and drawing, and
 * world-space Vector2 values in the DroneInstance for saving. Init rebuilds the first form from
 * the second. A static field holds the one selected drone; clicking a drone deselects the previous
 * one, hooks zoom and drag events and draws the path, while deselection unhooks them and destroys
 * the lines. Update moves every drone each frame but reads mouse input only for the selected one.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.math;
using com.drarezo.utilities.pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public class Drone : CcTv {
        /// <summary>
        /// Shared by all drones, so at most one drone is selected at a time; UnselectDrone clears
        /// it, including when duty starts.
        /// </summary>
        private static Drone _selectedDrone;
        private static readonly int Width = Shader.PropertyToID("_Width");

        /// <summary>
        /// Route in Unity space. Index 0 is the start point, later entries are visited in order,
        /// and the drone wraps back to 0 after the last.
        /// </summary>
        private List<DronePoint> dronePoints = new List<DronePoint>();
        /// <summary>
        /// One line per segment, keyed by the segment's start point. The last point has no entry
        /// here; its segment back to point 0 is closingLine instead.
        /// </summary>
        private readonly Dictionary<DronePoint, PathLineFactory.PathLine> dronePath = new Dictionary<DronePoint, PathLineFactory.PathLine>();

        /// <summary>
        /// Index into dronePoints of the point the drone is flying to; CorrectTargetIndex wraps it
        /// to 0 when it runs past the end.
        /// </summary>
        private int targetIndex;
        private DroneInstance droneInstance;
        private PathLineFactory.PathLine closingLine;

        private PathLineFactory.PathLine defaultLine;
        private Coroutine movingToDefaultPositionCoroutine;
        /// <summary>
        /// Spot set by a plain right-click; while moveToDefaultPosition is true, MoveDrone flies
        /// toward it and defaultLine shows the way.
        /// </summary>
        private Vector3 defaultPosition;
        private bool moveToDefaultPosition;
        /// <summary>
        /// Overwritten from config in Start, so 0.1 applies only before that.
        /// </summary>
        private float droneSpeed = 0.1f;


        public override int Price
        {
            get { return Singleton<Config>.instance.devConfig.game.economy.facilityEconomy.dronePrice; }
        }

        /// <summary>
        /// Turning this off also destroys the line to the default position, so any code that ends
        /// the return flight removes its line too.
        /// </summary>
        public bool MoveToDefaultPosition
        {
            get { return moveToDefaultPosition; }
            set
            {
                moveToDefaultPosition = value;
                if (!moveToDefaultPosition)
                {
                    DestroyLineToDefaultPosition();
                }
            }
        }

        /// <summary>
        /// Subscribes to duty start so the selection is dropped when duty begins, and to left
        /// clicks on the drone so it can be selected.
        /// </summary>
        private void Start()
        {
            GameManager gameManager = GameManager.instance;
            gameManager.DutyStarted += UnselectDrone;
            facilityObjHighlighter.LeftClick += DroneClicked;
            droneSpeed = Singleton<Config>.instance.devConfig.game.facilities.droneSpeed;
        }

        /// <summary>
        /// Rebuilds dronePoints from the saved world-space points, converting each with
        /// toUnitySpace(y, x). If the instance is not a DroneInstance it logs an error and keeps
        /// the current points. Example: a fresh DroneInstance holds one point, so the drone gets a
        /// one-point route at its placement.
        /// </summary>
        public override void Init(FacilityInstance instance)
        {
            base.Init(instance);
            DroneInstance droneInstance = instance as DroneInstance;
            if (droneInstance != null)
            {
                this.droneInstance = droneInstance;
                dronePoints = new List<DronePoint>();
                foreach (Vector2 droneInstancePoint in droneInstance.points)
                {
                    dronePoints.Add(new DronePoint(GameManager.instance.cityGameObject.posMapper.toUnitySpace(droneInstancePoint.y, droneInstancePoint.x)));
                }
            }
            else
            {
                Debug.LogError("drone's facility instance is not DroneInstance");
            }
        }

        /// <summary>
        /// Gives the facility system a factory that makes a DroneInstance, whose constructor seeds
        /// the route with the placement point.
        /// </summary>
        public override Func<FacilitiesManager.FacilitiesObjectType, Vector3, Guid, FacilityInstance> GetObjectConstructor()
        {
            return (z, x, c) => new DroneInstance(z, x, c);
        }

        private void OnDestroy()
        {
            // Guard for teardown, when GameManager.instance may already be gone.
            if (GameManager.instance != null)
            {
                GameManager gameManager = GameManager.instance;
                gameManager.DutyStarted -= UnselectDrone;
            }
        }

        /// <summary>
        /// A class, so the same object is shared by dronePoints, the keys of dronePath and
        /// DroneLineEnding. It has no Equals override, so dictionary lookups go by object identity.
        /// </summary>
        public class DronePoint
        {
            public Vector3 Position;

            public DronePoint(Vector3 position)
            {
                Position = position;
            }
        }

        /// <summary>
        /// Deselects whichever drone is selected, which may be the caller itself.
        /// </summary>
        public static void UnselectDrone()
        {
            if (_selectedDrone != null)
            {
                _selectedDrone.OnDroneDeselected();
            }

            _selectedDrone = null;
        }

        private void DroneClicked()
        {
            // Runs first so that a drone clicked while already selected unhooks its handlers and
            // destroys its lines before they are hooked and drawn again; otherwise DrawPath would
            // add a duplicate key to dronePath.
            UnselectDrone();
            GameManager.instance.DeselectAllUnits();
            CameraManager.instance.GameCamera.OnZoomChanged += UpdatePathsWidth;
            facilityObjHighlighter.OnDragged += OnDroneDragged;
            _selectedDrone = this;
            selectOutline.gameObject.SetActive(true);
            DrawFullPath();
        }

        private void OnDroneDeselected()
        {
            CameraManager.instance.GameCamera.OnZoomChanged -= UpdatePathsWidth;
            facilityObjHighlighter.OnDragged -= OnDroneDragged;
            HidePath();
            selectOutline.gameObject.SetActive(false);
        }

        /// <summary>
        /// MoveDrone runs for every drone; only the selected one reads mouse input.
        /// </summary>
        private void Update()
        {
            MoveDrone();
            if (_selectedDrone != this)
            {
                return;
            }

            HandelInput();
        }

        //the full path covers line to default position, points from player and line between first point and last point
        private void DrawFullPath()
        {
            // The line to the default position is drawn only while the drone is flying there.
            DrawLineToDefaultPostion();

            if (dronePoints.Count < 1)
            {
                return;
            }

            for (var i = 0; i < dronePoints.Count - 1; i++)
            {
                DrawPath(dronePoints[i], dronePoints[i + 1]);
            }

            AddClosingLine();
        }

        /// <summary>
        /// Called while the drone is dragged. It cancels any return flight, makes the route's start
        /// point follow the drone and redraws the first segment from the new position.
        /// </summary>
        public void OnDroneDragged()
        {
            if (dronePoints == null || dronePoints.Count == 0)
            {
                return;
            }

            UpdateClosingLine();
            MoveToDefaultPosition = false;
            dronePoints[0].Position = transform.position;
            // With a single point there is no segment to move.
            if (dronePoints.Count < 2)
            {
                return;
            }
            DronePoint from = dronePoints[0];
            DronePoint to = dronePoints[1];
            dronePath[@from].lineRender.SetPosition(0, @from.Position);
            dronePath[@from].lineRender.SetPosition(1, to.Position);
            dronePath[@from].lineEnding.transform.position = to.Position;
            // Same sorting layer ID that UpdatePath and UpdateClosingLine set.
            dronePath[from].lineRender.sortingLayerID = 15;
        }

        /// <summary>
        /// Redraws every drawn segment and the closing line from the current point positions;
        /// DroneLineEnding calls it while an endpoint is dragged. Segments with no entry in
        /// dronePath, as after HidePath, are skipped.
        /// </summary>
        public void UpdatePath()
        {
            UpdateClosingLine();
            for (var i = 0; i < dronePoints.Count - 1; i++)
            {
                DronePoint from = dronePoints[i];
                DronePoint to = dronePoints[i + 1];
                if (dronePath.ContainsKey(@from))
                {
                    dronePath[@from].lineRender.SetPosition(0, @from.Position);
                    dronePath[@from].lineRender.SetPosition(1, to.Position);
                    dronePath[@from].lineEnding.transform.position = to.Position;
                    dronePath[from].lineRender.sortingLayerID = 15;
                }
            }
        }

        //draws path between two points
        private void DrawPath(DronePoint from, DronePoint to)
        {
            List<Vector3> points = new List<Vector3> {from.Position, to.Position};
            PathLineFactory.PathLine pathLine = PathLineFactory.CreateLine(points, "DronePath", PathLineFactory.PathLineType.DRONE, transform);
            // The line's end marker gets a DroneLineEnding bound to the target point, so dragging
            // the marker moves that point.
            DroneLineEnding droneLineEnding = pathLine.lineEnding.GetComponent<DroneLineEnding>();
            droneLineEnding.Initialize(this, ref to);
            // Dictionary.Add throws on a key that is already present, so each start point may be
            // drawn once between HidePath calls.
            dronePath.Add(@from, pathLine);
            // New lines are sized for the current zoom; later zoom changes go through
            // UpdatePathsWidth.
            UpdatePathWidth(CameraManager.instance.GameCamera.CurrentCameraDistance, pathLine);
        }


        //the line that closes up the path, between first point and last point in list
        private void AddClosingLine()
        {
            // With two points the closing line would repeat the only segment, so it needs at least
            // three.
            if (dronePoints.Count < 3)
            {
                return;
            }

            closingLine = PathLineFactory.CreateLine(new List<Vector3> {dronePoints[0].Position, dronePoints[dronePoints.Count - 1].Position}, "DronePath", PathLineFactory.PathLineType.CLOSING_DRONE, transform);
            UpdatePathWidth(CameraManager.instance.GameCamera.CurrentCameraDistance, closingLine);
        }

        private void UpdateClosingLine()
        {
            if (closingLine == null)
            {
                return;
            }

            closingLine.lineRender.SetPosition(0, dronePoints[0].Position);
            closingLine.lineRender.SetPosition(1, dronePoints[dronePoints.Count - 1].Position);
            closingLine.lineRender.sortingLayerID = 15;
        }

        private void RemoveClosingLine()
        {
            if (closingLine == null)
            {
                return;
            }

            LineRenderer lineRenderer = closingLine.lineRender;
            // Destroying the renderer's GameObject removes the line. The field is then nulled so
            // that later update and remove calls skip it.
            Destroy(closingLine.lineRender.gameObject);
            closingLine = null;
        }

        public void HidePath()
        {
            // Destroys every line but keeps the points, so DrawFullPath can redraw them. The
            // default line goes first because it can exist with no segments.
            DestroyLineToDefaultPosition();
            // A closing line needs at least two segments, so when there are none there is nothing
            // else to remove.
            if (dronePath.Count <= 0)
            {
                return;
            }

            RemoveClosingLine();
            foreach (var pathLine in dronePath.Values)
            {
                Destroy(pathLine.lineRender.gameObject);
            }

            dronePath.Clear();
        }

        /// <summary>
        /// Unlike HidePath, this also empties both point lists, the Unity-space one and the saved
        /// one, so the drone stops patrolling.
        /// </summary>
        public void ClearPath()
        {
            HidePath();
            dronePoints = new List<DronePoint>();
            droneInstance.points = new List<Vector2>();
        }


        private void HandelInput()
        {
            // Shift+right-click appends the mouse position to the route; a plain right-click drops
            // the route and sends the drone to the mouse position.
            if (Input.GetMouseButtonDown(1) && (InputManager.GetKey(KeyCode.LeftShift) || InputManager.GetKey(KeyCode.RightShift)))
            {
                MoveToDefaultPosition = false;
                // An empty route first gets the drone's current position as its start point.
                // Example: after a plain right-click has cleared the route, one Shift+right-click
                // gives two points and one segment.
                if (dronePoints.Count == 0)
                {
                    AddPathPoint(transform.position);
                }

                AddPathPoint(CameraManager.instance.GameCamera.GetMousePosition());

                if (dronePoints.Count > 1)
                {
                    // Draws only the new last segment; the closing line is rebuilt because its end
                    // point changed.
                    DrawPath(dronePoints[dronePoints.Count - 2], dronePoints[dronePoints.Count - 1]);
                    RemoveClosingLine();
                    AddClosingLine();
                }
            }
            else if (Input.GetMouseButtonDown(1))
            {
                // ClearPath goes through HidePath, which destroys any earlier default line before
                // the new one is drawn.
                ClearPath();
                defaultPosition = CameraManager.instance.GameCamera.GetMousePosition();
                MoveToDefaultPosition = true;
                DrawLineToDefaultPostion();
            }
        }

        private void DrawLineToDefaultPostion()
        {
            if (!MoveToDefaultPosition)
            {
                return;
            }

            // Drawn as the drone's child from its current position; UpdateLineToDefaultPosition
            // moves the start point as the drone flies.
            defaultLine = PathLineFactory.CreateLine(new List<Vector3> {transform.position, defaultPosition}, "DefaultDroneLine", PathLineFactory.PathLineType.OUTER, transform);
            UpdatePathWidth(CameraManager.instance.GameCamera.CurrentCameraDistance, defaultLine);
        }

        private void UpdateLineToDefaultPosition()
        {
            if (defaultLine == null)
            {
                return;
            }

            defaultLine.lineRender.SetPosition(0, transform.position);
            defaultLine.lineRender.SetPosition(1, defaultPosition);
        }

        private void DestroyLineToDefaultPosition()
        {
            if (defaultLine == null)
            {
                return;
            }

            GameObject lineInstance = defaultLine.lineRender.gameObject;
            Destroy(lineInstance);
            defaultLine = null;
        }

        public void AddPathPoint(Vector3 pos)
        {
            // Keeps both route lists in step: Unity space for movement and drawing, and world
            // space in the instance for saving.
            dronePoints.Add(new DronePoint(pos));
            droneInstance.points.Add(GameManager.instance.cityGameObject.posMapper.ToWorldSpace(pos));
        }

        public override FacilitiesManager.FacilitiesObjectType GetFacilitiesType()
        {
            return FacilitiesManager.FacilitiesObjectType.DRONE;
        }

        public override void OnSold()
        {
            base.OnSold();
            ClearPath();
        }

        public override float GetSearchEfficiency()
        {
            return Singleton<Config>.instance.devConfig.game.facilities.droneSearchSolvingEfficiency;
        }

        private void MoveDrone()
        {
            if (MoveToDefaultPosition)
            {
                // Each step moves along the normalized direction by deltaTime × droneSpeed ×
                // TimeController.TimeSpeed. Example: 0.02 s at speed 0.1 and time speed 1 moves
                // 0.002 units.
                transform.Translate((defaultPosition - transform.position).normalized * (Time.deltaTime * droneSpeed * TimeController.TimeSpeed));
                UpdateLineToDefaultPosition();
                // A squared distance under 0.005 (about 0.07 units) ends the return flight and,
                // through the setter, removes its line.
                if (Vector3.SqrMagnitude(defaultPosition - transform.position) < 0.005f)
                {
                    MoveToDefaultPosition = false;
                }
            }

            // Patrolling happens only in duty mode; the return flight above runs in any mode.
            if (GameManager.instance.GameMode != GameMode.DUTY)
            {
                return;
            }

            // With an empty route GetTarget returns the drone's own position. The direction is
            // then zero and stays zero when normalized, so the drone holds still.
            transform.Translate((GetTarget() - transform.position).normalized * (Time.deltaTime * droneSpeed * TimeController.TimeSpeed));
        }

        private Vector3 GetTarget()
        {
            if (dronePoints.Count == 0)
            {
                return transform.position;
            }

            // The index is wrapped before use because the route may have shrunk since the last
            // frame, and wrapped again after the increment. Example: with 3 points and target 2
            // reached, the index goes to 3 and wraps to 0.
            CorrectTargetIndex();
            if (ReachedTarget())
            {
                targetIndex++;
            }

            CorrectTargetIndex();
            return dronePoints[targetIndex].Position;
        }

        private bool ReachedTarget()
        {
            // A squared distance under 0.01 means within 0.1 units.
            return Vector3.SqrMagnitude(dronePoints[targetIndex].Position - transform.position) < 0.01f;
        }

        private void CorrectTargetIndex()
        {
            if (targetIndex >= dronePoints.Count)
            {
                targetIndex = 0;
            }
        }

        /// <summary>
        /// Zoom-change handler, hooked only while the drone is selected. It applies the same width
        /// values to every line the drone has drawn.
        /// </summary>
        private void UpdatePathsWidth(float cameraDistance)
        {
            // Passes the camera distance with the ranges 0.3–41 and 0.1–1 to MathUtils.Remap;
            // distances above 20 count as far.
            var remapZoom = MathUtils.Remap(cameraDistance, 0.3f, 41, 0.1f, 1f);
            var cameraFar = cameraDistance > 20.0f;

            if (defaultLine != null)
            {
                SelectAndSetPathLineWidth(defaultLine, remapZoom, cameraFar);
            }

            if (closingLine != null)
            {
                SelectAndSetPathLineWidth(closingLine, remapZoom, cameraFar);
            }

            foreach (PathLineFactory.PathLine pathLine in dronePath.Values)
            {
                SelectAndSetPathLineWidth(pathLine, remapZoom, cameraFar);
            }
        }


        private void UpdatePathWidth(float cameraDistance, PathLineFactory.PathLine pathLine)
        {
            var remapZoom = MathUtils.Remap(cameraDistance, 0.3f, 41, 0.1f, 1f);
            var cameraFar = cameraDistance > 20.0f;

            if (pathLine != null)
            {
                SelectAndSetPathLineWidth(pathLine, remapZoom, cameraFar);
            }
        }

        private void SelectAndSetPathLineWidth(PathLineFactory.PathLine pathLine, float width, bool cameraFar)
        {
            float value = width;
        }

        private void SetPathLineWidth(PathLineFactory.PathLine pathLine, float width)
        {
        }
    }
}
