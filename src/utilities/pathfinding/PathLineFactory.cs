/*
 * Builds LineRenderer path lines from lists of points, choosing lift and material by PathLineType,
 * and keeps each created line in a static list so camera-driven updates can reach it. The static
 * constructor reads widths from Config and loads material assets from Resources. It keeps runtime
 * copies of those materials, and each copy is shared by the lines of its type. CreateLine reverses
 * the points and builds a PathLine under an owner transform, with an optional ending prefab
 * spawned through PrefabsDatabase. It then registers the line with PathLineHolder and the static
 * list, and applies the hide-path option. ChangeLineWidth later walks that list to toggle
 * visibility, set widths and retile textures from the camera height.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.utilities.math;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;

namespace com.drarezo.utilities.pathfinding
{
    public class PathLineFactory
    {
        /// <summary>
        /// Runs on first use of the class, so Config.instance and the Resources assets must be
        /// available by then; the widths are read once and do not follow later config changes.
        /// </summary>
        static PathLineFactory()
        {
            PathWidth = Config.instance.devConfig.game.pathWidth;
            // The inner width is half the outer one; a pathWidth of 0.4 gives 0.2.
            InnerPathWidth = Config.instance.devConfig.game.pathWidth / 2f;

            SmallWidthOuter = Config.instance.devConfig.game.smallWidthOfPath;
            // Same halving for the small widths: a smallWidthOfPath of 0.1 gives an inner value of
            // 0.05.
            SmallWidthInner = Config.instance.devConfig.game.smallWidthOfPath/2f;
            pathMaterialNewLine = Resources.Load<Material>("Models/Materials/pathMaterialNewLine");
            pathMaterial = Resources.Load<Material>("Models/Materials/PathMaterial");
            pathMaterialUnlit = Resources.Load<Material>("Models/Materials/PathMaterialUnlit");
            pathMaterialTask = Resources.Load<Material>("Models/Materials/PathMaterialTask");
            dronePathMaterial = Resources.Load<Material>("Models/Materials/DronePathMaterial");
            closingDronePathMaterial = Resources.Load<Material>("Models/Materials/ClosingDronePathMaterial");
            inthashMainTexture = Shader.PropertyToID("_MainTex");
            PathTexture = Resources.Load<Texture>("Graphics/Textures/road_texture4");
            // Instantiating the loaded materials gives runtime copies, so later SetTextureScale
            // calls change these copies and not the project assets.
            PathMaterialNewLine = GameObject.Instantiate(pathMaterial);
            PathMaterialInstantiated = GameObject.Instantiate(pathMaterial);
            PathMaterialUnlitInstantiated = GameObject.Instantiate(pathMaterialUnlit);
            PathMaterialTask = GameObject.Instantiate(pathMaterialTask);
            DronePathMaterial = GameObject.Instantiate(dronePathMaterial);
            ClosingDronePathMaterial = GameObject.Instantiate(closingDronePathMaterial);
        }

        public static readonly float PathWidth;
        public static readonly float InnerPathWidth;
        public static float SmallWidthOuter;
        public static float SmallWidthInner;

        public static Texture PathTexture { get; private set; }

        /// <summary>
        /// Asset references loaded from Resources; the public properties below hold the
        /// instantiated copies.
        /// </summary>
        private static Material pathMaterial, pathMaterialUnlit, pathMaterialTask, dronePathMaterial, closingDronePathMaterial, pathMaterialNewLine;
        public static Material PathMaterialInstantiated { get; private set; }
        public static Material PathMaterialUnlitInstantiated { get; private set; }
        public static Material PathMaterialTask { get; private set; }
        public static Material DronePathMaterial { get; private set; }
        public static Material ClosingDronePathMaterial { get; private set; }
        public static Material PathMaterialNewLine { get; private set; }

        /// <summary>
        /// Cached property id of _MainTex, used by every SetTextureScale call in this class.
        /// </summary>
        private static int inthashMainTexture;

        /// <summary>
        /// Spawns the prefab by id and places it under the parent; an unknown id makes Spawn return
        /// null, and the transform access then throws.
        /// </summary>
        public static GameObject DrawLineEnding(Vector3 position, Transform parent, string prefabId)
        {
			GameObject go = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn(prefabId);

            // The parent is set first with worldPositionStays false, and the position is then
            // assigned in world space, so the final world position equals the argument regardless
            // of the parent's transform.
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.transform.localScale = Vector3.one;
            return go;
        }

        private static bool IsCBetweenAB(Vector3 A, Vector3 B, Vector3 C)
        {
            bool flag;
            if (Vector3.Dot((B - A).normalized, (C - B).normalized) < 0f)
            {
                flag = Vector3.Dot((A - B).normalized, (C - A).normalized) < 0f;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Empties the static list without destroying any lines; their renderers stay in the scene,
        /// but ChangeLineWidth no longer reaches them.
        /// </summary>
        public static void listVectorLineClear()
        {
            allPathLineFromFactory.Clear();
        }

        private static bool poolingOn = false;

        private static List<PathLine> allPathLineFromFactory = new List<PathLine>();

        /// <summary>
        /// Drops every tracked line by clearing the list and replacing it with a new one; no scene
        /// objects are destroyed.
        /// </summary>
        public static void CleanStatic()
        {
            allPathLineFromFactory.Clear();
            allPathLineFromFactory = new List<PathLine>();
        }

        /// <summary>
        /// Under the hide-path option, CreateLine makes only OUTER endings depend on camera height;
        /// it sets the endings of the other three types active.
        /// </summary>
        public enum PathLineType
        {
            OUTER, TASK, DRONE, CLOSING_DRONE
        }

        /// <summary>
        /// Wraps one LineRenderer on its own child GameObject plus an optional ending object; Owner
        /// is the transform the line was created for, and PathLineHolder stores the line under it.
        /// </summary>
        public class PathLine
        {
            public LineRenderer lineRender;
            public GameObject lineEnding;

            public MaterialPropertyBlock mpb = new MaterialPropertyBlock();

            private PathLineType pathLineType;
            private const float SELECTED_PATH_POSITION = 0.0001f;

            public PathLine(List<Vector3> linepoints3, Transform owner, PathLineType pathLineType, GameObject lineEnding = null)
            {
                this.lineEnding = lineEnding;
                this.pathLineType = pathLineType;
                this.owner = owner;
                // Each line gets a new child object, so it has its own renderer and transform that
                // SetPosition can offset.
                var renderingChild = new GameObject();
                renderingChild.transform.SetParent(owner);
                if (lineEnding != null)
                {
                    // The ending becomes a child of the rendering object, so it moves with the
                    // line's renderer object and is destroyed along with it.
                    lineEnding.transform.SetParent(renderingChild.transform);

                }
                lineRender = renderingChild.gameObject.GetComponent<LineRenderer>();
                if (lineRender == null)
                {
                    lineRender = renderingChild.gameObject.AddComponent<LineRenderer>();
                }
                lineRender.receiveShadows = false;
                lineRender.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                // The flat width curve is built once and shared by all lines; with widthMultiplier
                // 0.2, a new line starts 0.2 units wide until ChangeLineWidth sets explicit
                // widths.
                if (curve == null)
                {
                    curve = new AnimationCurve();
                    curve.AddKey(0f, 1f);
                    curve.AddKey(1f, 1f);
                }

                lineRender.widthCurve = curve;
                lineRender.widthMultiplier = 0.2f;
                lineRender.generateLightingData = false;
                lineRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // positionCount is set before SetPositions so the renderer holds exactly the given
                // points.
                lineRender.positionCount = linepoints3.Count;
                lineRender.SetPositions(linepoints3.ToArray());
            }

            private static int _SPEED_PROPERTY = Shader.PropertyToID("_Speed");
            private static int _OFFSET_PROPERTY = Shader.PropertyToID("_Offset");

            public PathLineType PathLineType { get { return pathLineType; } }

            private static AnimationCurve curve = null;

            private Transform owner;
            public Transform Owner { get { return owner; } }

            public void SetColor(Color color)
            {
                if (lineRender == null)
                    return;
                // Renderer.material creates a per-renderer copy of the shared material on first
                // access, so the color change affects only this line, and from then on the line no
                // longer follows changes to the shared type material.
                lineRender.material.color = color;
            }

            /// <summary>
            /// A selected line is raised by SELECTED_PATH_POSITION in local space and an unselected
            /// one returns to zero, so a selected line sits just above lines drawn at the same
            /// height.
            /// </summary>
            public void SetPosition(bool isSelected = false)
            {
                if (lineRender == null)
                    return;
                if (lineRender.transform == null)
                {
                    Debug.LogWarning("PathLineFactory SetPosition lineRender.gameObject == null");
                    return;
                }
                if (isSelected)
                {
                    lineRender.transform.localPosition = new Vector3(0f, SELECTED_PATH_POSITION, 0f);
                }
                else
                {
                    lineRender.transform.localPosition = Vector3.zero;
                }
            }
        }


        /// <summary>
        /// Builds and registers one line. The owner defaults to a new empty object under
        /// PathLineHolder. airLine raises the ending by a config offset, so it needs a type that
        /// creates an ending; CLOSING_DRONE leaves lineEnding null.
        /// </summary>
        public static PathLine CreateLine(List<Vector3> path, string name, PathLineType pathLineType, Transform owner = null,  bool airLine = false)
        {
            float width = 0f;
            float heigh = 0f;

            Material material = null;
            switch (pathLineType)
            {

                case PathLineType.OUTER:
                    width = PathWidth;
                    heigh = 0.01f;
                    material = PathMaterialNewLine;
                    break;

                case PathLineType.TASK:
                    width = PathWidth;
                    heigh = 0.01f;
                    material = PathMaterialTask;
                    break;

                case PathLineType.DRONE:
                    width = PathWidth;
                    heigh = 0.01f;
                    material = DronePathMaterial;
                    break;

                case PathLineType.CLOSING_DRONE:
                    width = PathWidth;
                    heigh = 0.01f;
                    material = ClosingDronePathMaterial;
                    break;
            }
             // The points are copied in reverse order and lifted by heigh, so index 0 is the last
             // point of the input path, which is where the ending goes. For example, [P0, P1, P2]
             // becomes [P2, P1, P0], each 0.01 higher. An empty path makes the index 0 access
             // throw for the types that place an ending.
             List<Vector3> backwarPathVerticies = null;
                backwarPathVerticies = new List<Vector3>(path.Count);
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    Vector3 point = path[i];
                    backwarPathVerticies.Add(new Vector3(point.x, point.y + heigh, point.z));
                }

            bool toDraw = false;
            if (pathLineType != PathLineType.CLOSING_DRONE && pathLineType != PathLineType.DRONE && pathLineType != PathLineType.TASK)
            {
                Vector3 cameraPosition = CameraManager.instance.GameCamera.transform.position;
                if (cameraPosition.y > Config.instance.devConfig.optimizationConfig.whenStopDrawLineCameraDistance)
                {
                    toDraw = true;
                }
                else
                {
                    toDraw = false;
                }
            }
            else
            {
                toDraw = false;
            }

            PathLineFactory.PathLine vectorP = null;
            // Without an owner, a new empty object is made under PathLineHolder so the line still
            // has a key for the holder's dictionary.
            if (owner == null)
            {
                GameObject newObj = new GameObject();
                newObj.transform.SetParent(PathLineHolder.instance.transform);
                owner = newObj.transform;
            }
            {
                switch (pathLineType)
                {

                    case PathLineType.OUTER:
                        // DrawLineEnding first parents the ending to owner, and the PathLine
                        // constructor then moves it under the line's rendering child.
                        vectorP = new PathLine(backwarPathVerticies, owner, pathLineType, PathLineFactory.DrawLineEnding(backwarPathVerticies[0], owner, "LineEnding"));
                        break;

                    case PathLineType.CLOSING_DRONE:
                        vectorP = new PathLine(backwarPathVerticies, owner, pathLineType);
                        break;

                    case PathLineType.TASK:
                        vectorP = new PathLine(backwarPathVerticies, owner, pathLineType, PathLineFactory.DrawLineEnding(backwarPathVerticies[0], owner, "TaskQueueLineEnding"));
                        break;


                    case PathLineType.DRONE:
                        vectorP = new PathLine(backwarPathVerticies, owner, pathLineType, PathLineFactory.DrawLineEnding(backwarPathVerticies[0], owner, "DronePathLineEnding"));
                        break;


                }

                // sharedMaterial assigns the per-type copy without cloning it, so texture-scale
                // changes to that copy reach every line of the type that has not yet been given
                // its own copy by SetColor.
                vectorP.lineRender.sharedMaterial = material;
                if (pathLineType == PathLineType.TASK)
                {
                    vectorP.lineRender.textureMode = LineTextureMode.Tile;
                    // Tiling x is lerped by camera height over maxCameraHeight; Mathf.Lerp clamps
                    // its factor, so at half that height x is midway between the min and max zoom,
                    // and above it x stays at the max.
                    Vector2 scale = new Vector2(Mathf.Lerp(BaseMoveTask.PathTexturemMinZoom, BaseMoveTask.PathTexturemMaxZoom, CameraManager.instance.GameCamera.transform.position.y / BaseMoveTask.maxCameraHeight), 1f);
                    DronePathMaterial.SetTextureScale(inthashMainTexture, scale);
                    ClosingDronePathMaterial.SetTextureScale(inthashMainTexture, scale);
                }
                else if (pathLineType == PathLineType.DRONE || pathLineType == PathLineType.CLOSING_DRONE)
                {
                    vectorP.lineRender.textureMode = LineTextureMode.Tile;
                    Vector2 scale = new Vector2(Mathf.Lerp(BaseMoveTask.PathTexturemMinZoom, BaseMoveTask.PathTexturemMaxZoom, CameraManager.instance.GameCamera.transform.position.y / BaseMoveTask.maxCameraHeight), 1f);
                    PathMaterialTask.SetTextureScale(inthashMainTexture, scale);
                }

                // Registration reparents the rendering child under PathLineHolder while keeping
                // its world position, and stores the line under its owner if that owner has no
                // line yet.
                PathLineHolder.instance.AddPathLine(vectorP);

                // ChangeLineWidth iterates this static list; each created line is added here even
                // when the holder already tracks another line for the same owner.
                allPathLineFromFactory.Add(vectorP);
                ChangeLineWidthOneLine(vectorP, CameraManager.instance.GameCamera.transform.position.y, true);
                ChangeLineWidthOneLine(vectorP, CameraManager.instance.GameCamera.transform.position.y);
            }

			// With the hide-path option on, an OUTER ending is hidden while the camera is above
			// whenStopDrawLineCameraDistance and shown below it; endings of the other types are
			// set active.
			if (Config.instance.playerConfig.options.gameplay.hidePath) {
				if (pathLineType != PathLineType.CLOSING_DRONE && pathLineType != PathLineType.DRONE && pathLineType != PathLineType.TASK) {
					if (CameraManager.instance.GameCamera.transform.position.y > Config.instance.devConfig.optimizationConfig.whenStopDrawLineCameraDistance) {
						if (vectorP.lineEnding != null) {
							vectorP.lineEnding.gameObject.SetActive (false);
						}
					} else {
						if (vectorP.lineEnding != null) {
							vectorP.lineEnding.gameObject.SetActive (true);
						}
					}
				} else {
					if (vectorP.lineEnding != null) {
						vectorP.lineEnding.gameObject.SetActive (true);
					}
				}
			}
			
			

            if (airLine)
            {
                // Raises the ending in world space by additionalAirUnitLinesOffset; only the
                // ending moves, and the line points keep their 0.01 lift.
                Vector3 pointPos = vectorP.lineEnding.transform.position;
                pointPos = new Vector3(pointPos.x, pointPos.y + Config.instance.devConfig.game.units.additionalAirUnitLinesOffset, pointPos.z);
                vectorP.lineEnding.transform.position = pointPos;
            }

            return vectorP;
        }

        /// <summary>
        /// Returns early when the line or its renderer is missing; a destroyed renderer compares
        /// equal to null under Unity's equality.
        /// </summary>
        public static void ChangeLineWidthOneLine(PathLine pathLine, float cameraDistance, bool overideCameraFar = false)
        {
            if (pathLine == null)
            {
                return;
            }

            if (pathLine.lineRender == null)
            {
                return;
            }

            float remaped = MathUtils.Remap(cameraDistance, 0.3f, 41f, 0.1f, 1f);


            float regularWidth = PathWidth;
            float diffrentWidth = InnerPathWidth;
            float width = remaped;

            bool isCamerainDistance = cameraDistance > Config.instance.devConfig.game.cameraDistanceToChangeWidthOfPath;
            if (overideCameraFar)
            {
                isCamerainDistance = false;
            }


        }

        /// <summary>
        /// Takes the camera height. With hide-path on and the camera above
        /// whenStopDrawLineCameraDistance, it hides each tracked renderer and ending and returns
        /// before touching widths or tiling.
        /// </summary>
        public static void ChangeLineWidth(float cameraDistance)
        {


            if (Config.instance.playerConfig.options.gameplay.hidePath)
            {
                if (cameraDistance > Config.instance.devConfig.optimizationConfig.whenStopDrawLineCameraDistance)
                {
                    foreach (PathLine lineM in allPathLineFromFactory)
                    {
                        if (lineM.lineRender == null)
                            continue;
                        if (lineM.lineRender == null)
                            continue;
                        lineM.lineRender.enabled = false;
                        if (lineM.lineEnding != null)
                        {
                            lineM.lineEnding.gameObject.SetActive(false);
                        }
                    }
        
                    return;
                }
                else
                {
                    // Below the threshold, all tracked renderers and endings are shown again
                    // before the widths are updated.
                    foreach (PathLine lineM in allPathLineFromFactory)
                    {
                        if (lineM.lineRender == null)
                            continue;
                        if (lineM.lineRender == null)
                            continue;
                       
                        lineM.lineRender.enabled = true;
                        if (lineM.lineEnding != null)
                        {
                            lineM.lineEnding.gameObject.SetActive(true );
                        }
                    }
                }
               
            }

            foreach (PathLine lineM in allPathLineFromFactory)
            {
                // Lines whose renderer was destroyed, for example by PathLineHolder.CleanOldLine,
                // stay in the list and are skipped.
                if (lineM.lineRender == null)
                    continue;
                ChangeLineWidthOneLine(lineM, cameraDistance);
            }
            // One width shared by all tracked lines, lerped by the clamped camera-height ratio;
            // setting startWidth and endWidth to it makes each line equally wide along its length.
            float width = Mathf.Lerp(BaseMoveTask.PathSmallMinWidth, BaseMoveTask.PathSmallMaxWidth, cameraDistance / BaseMoveTask.maxCameraHeight);
            foreach (PathLine lineM in allPathLineFromFactory)
            {
                if (lineM.lineRender == null)
                    continue;
                
                lineM.lineRender.startWidth = width; lineM.lineRender.endWidth = width;
                
            }
            // The same clamped height ratio sets the tiling of the drone, closing-drone and task
            // material copies, which reaches every line still drawing with them through
            // sharedMaterial.
            Vector2 scale = new Vector2(Mathf.Lerp(BaseMoveTask.PathTexturemMinZoom, BaseMoveTask.PathTexturemMaxZoom, cameraDistance / BaseMoveTask.maxCameraHeight), 1f);
            DronePathMaterial.SetTextureScale(inthashMainTexture, scale);
            ClosingDronePathMaterial.SetTextureScale(inthashMainTexture, scale);
            PathMaterialTask.SetTextureScale(inthashMainTexture, scale);

        }
    }
}
