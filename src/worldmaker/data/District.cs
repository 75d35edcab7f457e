/*
 * Represents one map district as a Unity component. It owns the district's area polygon and border
 * renderers, wraps its point-of-interest store, and tracks the scenes and units currently inside
 * it. Init must run before most other members, because it wires the renderer, the merged-scenes
 * marker, the radio tooltip, and handlers on the game manager and camera. Register and unregister
 * calls for scenes and units update the hash sets, forward the change to the assigned district
 * dispatcher, and raise the count and info events that feed the merged-scene tag. While scenes are
 * hidden, scene and squad tags are gathered onto one merged marker at the center point, and a
 * static registry of live districts lets CleanStatic reset all of them at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.incidents;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.units;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using EPPZ.Geometry.Model;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace com.drarezo.worldmaker.data {
    /// <summary>
    /// Class represents district area
    /// </summary>
    public class District : MonoBehaviour, IComparer<District>, IRuntimeChangingSortingOrder {
        /// <summary>
        /// Handlers receive the live units set held in the field, not a separate collection.
        /// </summary>
        public delegate void UnitsChanged(HashSet<Unit> unit);

        /// <summary>
        /// Raised by RegisterUnit on each call, and by UnregisterUnit only when a unit was actually
        /// removed.
        /// </summary>
        public event UnitsChanged OnUnitsChanged;
        public event Action OnDistrictDataInfoNeedUpdate; //called when: add/remove units or add/remove scenes

        /// <summary>
        /// Raised through InvokeEventSetSortingOrderChange whenever a dispatcher is assigned or
        /// removed, since Compare orders districts by their dispatcher.
        /// </summary>
        public event Action SetSortingOrderChange;

        /// <summary>
        /// Static, so one handler list is shared by all districts; any district's OnDestroy raises
        /// it and then sets it to null for every district.
        /// </summary>
        public static event Action OnDistrictDestroy;

        /// <summary>
        /// Registry of live districts: added in Awake, removed in OnDestroy, and walked by
        /// CleanStatic.
        /// </summary>
        private static List<District> AllListDistrict = new List<District>();
        private IDistrictPOI poi;
        /// <summary>
        /// POI types present in this district; Init fills it, AddExistingPois and
        /// RemoveExistingPois keep it in step with the store, and the daughter school entry is
        /// appended separately.
        /// </summary>
        public List<PoiType> existingPois = new List<PoiType>();
        protected Renderer renderedPolygonGameObject;
        private Color defaultAreaColor;
        private GameObject mergedScenes;
        private MergedSceneTag mergedSceneTag;
        /// <summary>
        /// True while scene tags are gathered on the merged marker; RegisterScene reads it to
        /// decide where a new scene tag goes.
        /// </summary>
        private bool hideScenes;
        private HashSet<Scene> scenes = new HashSet<Scene>();
        private HashSet<Unit> units = new HashSet<Unit>();
        private static int countDistrict = 0;
        private const float TAG_MOVING_SPEED = 0.5f;

        public bool TestMode;
        public List<MeshRenderer> borderRenderers = new List<MeshRenderer>();
        public Color defaultBoarderColor;
        public Color selectedBoarderColor;

        /// <summary>
        /// Shader property IDs are looked up once and reused for every SetColor and SetFloat call.
        /// </summary>
        public static readonly int SHADER_COLOR_PROP = Shader.PropertyToID("_Tint");
        static readonly int WIDTH_PROP = Shader.PropertyToID("_Width");
        static readonly int COLOR_PROP = Shader.PropertyToID("_Color");

        /// <summary>
        /// Starts as a no-op so RegisterScene can invoke it without a null check; the cleanup
        /// methods set it to null, which is why UnregisterScene checks it.
        /// </summary>
        public Action<int> SceneCountChanged = c => { };
        public Action<int, int, int> UnitsInDistrictChange;
        public RenderTexture texture;
        private RadioTooltip radioTooltip;
        /// <summary>
        /// Same no-op default as SceneCountChanged; it receives null when the dispatcher is
        /// removed.
        /// </summary>
        public Action<Dispatcher> DispatcherChanged = dispatcher => { };

        /// <summary>
        /// Registration happens in Awake, so a district is in the registry before Init runs.
        /// </summary>
        private void Awake() {
            AllListDistrict.Add(this);
        }

        /// <summary>
        /// Resets every registered district: each drops its handlers and collections, then the
        /// registry is emptied.
        /// </summary>
        public static void CleanStatic() {
            foreach (District district in AllListDistrict) {
                district.ClearStaticLoacl();
            }

            AllListDistrict.Clear();
            AllListDistrict = new List<District>();
        }

        /// <summary>
        /// Afterwards units and NavConnections are null, so unit calls depend on the null check in
        /// UnregisterUnit; clearing the static OnDistrictDestroy affects every district.
        /// </summary>
        private void ClearStaticLoacl() {
            SceneCountChanged = null;
            OnDistrictDataInfoNeedUpdate = null;
            OnDistrictDestroy = null;
            if (CameraManager.instance != null && CameraManager.instance.GameCamera != null) {
                CameraManager.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
            }

            if (GameManager.instance != null) {
                GameManager.instance.ZeroScenes -= ToggleMergedSecenesOff;
                GameManager.instance.DutyEnded -= Instance_DutyEnded;
                GameManager.instance.DutyStarted -= OnDutyStarted;
            }
            
            if (NavConnections != null) {
                NavConnections.Clear();
                NavConnections = null;
            }
            if (units != null) {
                units.Clear();
                units = null;
            }
            DispatcherChanged = null;
        }

        /// <summary>
        /// The selected queue is one above the default, so highlighted borders are drawn after
        /// unselected ones.
        /// </summary>
        public virtual int DefaultRenderQueue => 2000; 
        
        public virtual int SelectedRenderQueue => 2001; 

        public virtual IDistrictPOI POI => poi;

        /// <summary>
        /// Valid only after Init, which creates mergedScenes.
        /// </summary>
        public Transform MergeSceneTransfrom() {
            return mergedScenes.transform;
        }


        public HashSet<NavConnection> NavConnections { get; private set; }


        public HashSet<Scene> Scenes => scenes;
        public HashSet<Unit> Units => units;

        public DistrictBounds DistrictBounds { get; protected set; }
        public DistrictDispatcher DistrictDispatcher { get; private set; }

        public Polygon SelectionArea { get; private set; }
        public Vector3 CenterPoint { get; private set; }
        public int SceneCount => scenes.Count;

        /// <summary>
        /// Counts only the scenes the player has already reacted to.
        /// </summary>
        public int InterventionCount => scenes.Count(s => s.playerReacted);
        public int PoliceUnitCount => units.Count(u => u.Squad.Type == ObjectType.POLICE);
        public int FireUnitCount => units.Count(u => u.Squad.Type == ObjectType.FIRE);
        public int MedicalUnitCount => units.Count(u => u.Squad.Type == ObjectType.MEDICAL);
        public int CareerPoints => DistrictBounds.CareerPoints;

        public string CountryIso => DistrictBounds.isoCode;

        public virtual string DistrictName => DistrictBounds.Name;

        public virtual float DistrictIncidentArea => DistrictBounds.roads;

        public RadioTooltip RadioTooltip => radioTooltip;

        /// <summary>
        /// The radio tooltip is shown unless the merged-scene tag is active in the hierarchy;
        /// before Init the tag is null and the result is true.
        /// </summary>
        public bool ShowRadioToolTip() {
            bool showRadioTooltip = true;
            if (mergedSceneTag != null) {
                showRadioTooltip = !mergedSceneTag.gameObject.activeInHierarchy;
            }

            return showRadioTooltip;
        }

        /// <summary>
        /// Requires Init, since mergedSceneTag is found there.
        /// </summary>
        public void ShowMessage(string message) {
            mergedSceneTag.ShowMessage(message);
        }
        
        public void FillAllPoisForTest() {
            POI.FillAllPoisForTest();
        }

        /// <summary>
        /// The click sound plays only when enabling with playSound set. Border color is applied
        /// after the renderer changes, because ChangeBorderColor(null) resets the render queue only
        /// while the area renderer is disabled.
        /// </summary>
        public virtual void SetHighlightArea(bool active, bool playSound = true) {
            if (active) {
                if (playSound) {
                    MenuAudio.instance.ButtonClicked();
                }
            }

            renderedPolygonGameObject.enabled = active;
            if (active) {
                ChangeBorderColor(defaultBoarderColor);
            }
            else {
                ChangeBorderColor(null);
            }
        }

        /// <summary>
        /// Null restores the color captured in Init; in TestMode that capture is skipped, so no
        /// captured color exists.
        /// </summary>
        public void SetAreaColor(Color? color) {
            if (color != null) {
                renderedPolygonGameObject.material.SetColor(SHADER_COLOR_PROP, color.Value);
            }
            else {
                renderedPolygonGameObject.material.SetColor(SHADER_COLOR_PROP, defaultAreaColor);
            }
        }

        /// <summary>
        /// Order matters: SetHighlightArea needs the renderer, mergedScenes must exist before its
        /// tag is found, and the tag must be found before the count and info events are wired to
        /// it.
        /// </summary>
        public void Init(DistrictBounds districtBounds, AreaPOI poi, GameObject renderedPolygonGameObject
            , Vector3 centerPoint, Polygon selectionArea) {
            DistrictBounds = districtBounds;
            this.poi = poi;
            this.renderedPolygonGameObject = renderedPolygonGameObject.GetComponent<Renderer>();
            // Places the area polygon at the world origin, 0.01 below zero height.
            this.renderedPolygonGameObject.transform.position = new Vector3(0, -0.01f, 0);
            // Starts unhighlighted: the renderer is disabled and the borders get the default color
            // and queue.
            SetHighlightArea(false);

            // The color is read only when the material exposes the tint property, so
            // SetAreaColor(null) can restore it later.
            if (!TestMode && this.renderedPolygonGameObject.material.HasProperty(SHADER_COLOR_PROP)) {
                defaultAreaColor = this.renderedPolygonGameObject.material.GetColor(SHADER_COLOR_PROP);
            }

            CenterPoint = centerPoint;
            // Water districts load a different merged-scenes prefab; either one is parented to
            // this district and placed at the center point.
            mergedScenes = this is WaterDistrict
                ? Instantiate(
                        Resources.Load("Models/MergedScenesWater") as GameObject
                        , transform)
                : Instantiate(
                    Resources.Load("Models/MergedScenes") as GameObject, transform);

            mergedScenes.transform.position = CenterPoint;
            radioTooltip = Instantiate(
                    Resources.Load("Models/RadioTooltipDispatcher") as GameObject
                    , transform)
                .GetComponent<RadioTooltip>();
            // The tooltip sits offset from the center point by 2 on x and 0.5 on z.
            radioTooltip.transform.position = CenterPoint + new Vector3(2, 0, 0.5f);

            mergedSceneTag = mergedScenes.GetComponentInChildren<MergedSceneTag>();
            mergedSceneTag.SetDistrict(this);
            // The marker starts hidden, and only ToggleMergedScenes shows it.
            mergedScenes.gameObject.SetActive(false);

            // Removing before adding keeps DutyEnded from holding this handler twice if Init runs
            // again.
            GameManager.instance.DutyEnded -= Instance_DutyEnded;
            GameManager.instance.DutyEnded += Instance_DutyEnded;
            GameManager.instance.DutyStarted += OnDutyStarted;
            // The tag shows zero before any scene registers; later counts arrive through
            // SceneCountChanged.
            mergedSceneTag.UpdateSceneCount(0);
            SceneCountChanged += mergedSceneTag.UpdateSceneCount;
            OnDistrictDataInfoNeedUpdate += mergedSceneTag.UpdateUnitsInDistrict;

            SelectionArea = selectionArea;
            // Zoom changes rescale the border width through ChangeLineWidth.
            if (CameraManager.instance != null) {
                CameraManager.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }

            // NavConnections is created here, so AssignNavConnectionToPoi must come after Init.
            NavConnections = new HashSet<NavConnection>();

            GameManager.instance.ZeroScenes += ToggleMergedSecenesOff;
            // Each PoiType the store reports is listed, and ROAD is then appended without a check.
            foreach (PoiType poiType in Enum.GetValues(typeof(PoiType))) {
                if (poi.HasPoiOfType(poiType)) {
                    existingPois.Add(poiType);
                }
            }

            existingPois.Add(PoiType.ROAD);
        }

        /// <summary>
        /// Adds a type only when the store now has it and it is not listed yet, so repeated calls
        /// add nothing new.
        /// </summary>
        public void AddExistingPois(PoiType poiType) {
            if (poi.HasPoiOfType(poiType) && !existingPois.Contains(poiType)) {
                existingPois.Add(poiType);
            }
        }

        /// <summary>
        /// Mirror of AddExistingPois: removes a type only when the store no longer has it.
        /// </summary>
        public void RemoveExistingPois(PoiType poiType) {
            if (!poi.HasPoiOfType(poiType) && existingPois.Contains(poiType)) {
                existingPois.Remove(poiType);
            }
        }

        /// <summary>
        /// Hides the merged marker when duty ends; before Init nothing happens.
        /// </summary>
        private void Instance_DutyEnded() {
            if (mergedScenes != null) {
                mergedScenes.SetActive(false);
            }
        }

        /// <summary>
        /// Without a dispatcher nothing happens; otherwise units in normal state are sent back
        /// before the dispatcher is told that duty has started.
        /// </summary>
        private void OnDutyStarted() {
            if (DistrictDispatcher != null) {
                foreach (Unit unit in units) {
                    if (unit.IsInNormalState) {
                        unit.ReturnToDispatcher();
                    }
                }

                DistrictDispatcher.DutyStarted();
            }
        }

        /// <summary>
        /// Renders a top-down orthographic preview into a new 200 by 200 texture with a 24-bit
        /// depth buffer.
        /// </summary>
        public void RenderPreviewTexture(Camera cam) {
            texture = new RenderTexture(200, 200, 24);

            texture.name = "FromDistrict";
            Vector2 _centroid = this.SelectionArea.centroid;
            Rect _bounds = this.SelectionArea.bounds;

            cam.targetTexture = texture;
            cam.transform.position = new Vector3(_centroid.x, 1.0f, _centroid.y);
            cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            cam.orthographic = true;
            // Orthographic size is half the view height, so 0.55 times the larger side leaves a
            // margin; bounds of 10 by 6 give size 5.5 and an 11-unit-tall view.
            cam.orthographicSize = Mathf.Max(_bounds.width, _bounds.height) * 0.55f;

            // The area is highlighted only for this one Render call; the disabling call plays no
            // sound, because SetHighlightArea plays it only when enabling.
            this.SetHighlightArea(active: true, playSound: false);
            cam.Render();
            this.SetHighlightArea(active: false, playSound: true);
            // The camera target is cleared so the camera renders to the screen again; the texture
            // stays in the field until OnDestroy releases it.
            cam.targetTexture = null;
        }

        /// <summary>
        /// Undoes Init: removes the district from the registry, unhooks the tag, manager and camera
        /// handlers, and clears the events. OnDistrictDestroy is raised before it is set to null.
        /// </summary>
        private void OnDestroy() {
            AllListDistrict.Remove(this);
            if (this.mergedSceneTag != null) {
                this.SceneCountChanged -= this.mergedSceneTag.UpdateSceneCount;
                this.OnDistrictDataInfoNeedUpdate -= this.mergedSceneTag.UpdateUnitsInDistrict;
                this.mergedSceneTag.CleanStaticLocal();
            }

            if (GameManager.instance != null) {
                GameManager.instance.ZeroScenes -= this.ToggleMergedSecenesOff;
                GameManager.instance.DutyEnded -= this.Instance_DutyEnded;
                GameManager.instance.DutyStarted -= this.OnDutyStarted;
            }

            OnDistrictDestroy?.Invoke();
            if (CameraManager.instance != null && CameraManager.instance.GameCamera != null) {
                CameraManager.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
            }

            SceneCountChanged = null;
            OnDistrictDataInfoNeedUpdate = null;
            OnDistrictDestroy = null;
            if (texture != null) {
                Destroy(texture);
            }
        }

        public bool HasPoiOfType(PoiType poiType) {
            return POI.HasPoiOfType(poiType);
        }

        /// <summary>
        /// Returns true as soon as any listed type is present; an empty list gives false.
        /// </summary>
        public bool HasPoiOfTypes(List<PoiType> poiTypes) {
            foreach (PoiType poiType in poiTypes) {
                if (POI.HasPoiOfType(poiType)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With the fast-lookup option on, the fast search runs first, and the full search runs
        /// only when it returns null or empty.
        /// </summary>
        public string GetNearestAddress(Vector3 point) {
            if (Config.instance.devConfig.optimizationConfig.useGetPoiFast) {
                string address = POI.GetNearestAddress1Fast(point);
                if (string.IsNullOrEmpty(address)) {
                    return POI.GetNearestAddress1(point);
                }

                return address;
            }

            return POI.GetNearestAddress1(point);
        }

        /// <summary>
        /// Wraps the store's result in a Location tied to this district and type; the Location
        /// getters below do the same.
        /// </summary>
        public Location GetPoiOfType(PoiType poiType) {
            return new Location(this, POI.GetPoiOfType(poiType), poiType);
        }

        public Location GetPoiOfTypeWithDistanceFromPosition(PoiType poiType, Vector3 from, float distance) {
            return new Location(this, POI.GetPoiOfTypeWithDistanceFromPosition(poiType, from, distance), poiType);
        }

        /// <summary>
        /// Passes the game manager's global unit and incident lists so the store can keep
        /// minDistance from them.
        /// </summary>
        public Location GetPoiOfTypeAwayFromUnitsAndIncydents(PoiType poiType, float minDistance) {
            return new Location(this, POI.GetPoiAwayFromUnitsAndIncydents(
                poiType, GameManager.instance.unitList, GameManager.instance.incidentList, minDistance), poiType);
        }

        public IObjectOnMap[] GetPoisOfType(PoiType poiType) {
            return POI.GetPoisOfType(poiType);
        }
        
        public Location GetNextStation(PoiType poiType) {
            return new Location(this, POI.GetNextStation(poiType), poiType);
        }
        
        public void OrderStationsByDistance() {
            POI.OrderStationsByDistance(); ;
        }
        
        public IObjectOnMap DeletePoi(PoiType poiType, Vector3 position) {
            return POI.DeletePoi(position, poiType, this);
        }

        public void AddPoi(IObjectOnMap objectOnMap, PoiType poiType, bool delete = true) {
            POI.AddPoi(objectOnMap, poiType, delete);
        }

        /// <summary>
        /// Anchors the daughter school on a school POI when the district has any, otherwise on a
        /// building POI.
        /// </summary>
        public void AddDaughterSchoolPoi()
        {
            if (this.POI.TypeToArrayMap[PoiType.SCHOOL].Length > 0)
            {
                this.AddDaughterSchoolPoi(PoiType.SCHOOL);
            }
            else
            {
                Debug.LogWarning("No school poi in area, daughter school, will be placed on building poi");
                this.AddDaughterSchoolPoi(PoiType.BUILDING);
            }
        }
        
        /// <summary>
        /// Picks one anchor POI and registers it as the sole DAUGHTER_SCHOOL entry in the store's
        /// map, then lists that type as existing.
        /// </summary>
        private void AddDaughterSchoolPoi(PoiType onPoi)
        {
            // The seed comes from config, so the same candidate count yields the same index on
            // every run.
            System.Random random = new System.Random(Config.instance.devConfig.cityGeometry.daughterPoiSeed);

            // Next(n) returns 0 to n-1, so the index lies in 0 to Length-2; with a single
            // candidate, Next(0) yields 0.
            int value = random.Next(this.POI.TypeToArrayMap[onPoi].Length - 1);
                
            IObjectOnMap specificPoi;
            
            LevelData levelData = LevelDataHelper.GetLevelData();

            if (levelData != null)
            {
                // The first index picked is stored in the campaign data, and later calls reuse it.
                // This keeps the daughter school on the same point across loads while the stored
                // index still fits the candidate count.
                if (!levelData.campaignData.daughterSchoolPoi.HasValue)
                {
                    levelData.campaignData.daughterSchoolPoi = value;
                }

                int storedIndex = levelData.campaignData.daughterSchoolPoi.Value;
                // The stored index is used only while it is in range; for example, a stored 5 with
                // 4 candidates falls back to this run's random value.
                specificPoi = this.POI.TypeToArrayMap[onPoi][storedIndex >= 0 && storedIndex < this.POI.TypeToArrayMap[onPoi].Length ? storedIndex : value];
            }
            else
            {
                specificPoi = this.POI.TypeToArrayMap[onPoi][value];
            }

            IObjectOnMap[] poiOnTypeMap = { specificPoi };
            this.POI.TypeToArrayMap.Add(PoiType.DAUGHTER_SCHOOL, poiOnTypeMap);
            this.existingPois.Add(PoiType.DAUGHTER_SCHOOL);
        }

        /// <summary>
        /// Coroutine that yields the store's own coroutine, so the caller waits for it to finish;
        /// result is passed straight through.
        /// </summary>
        public IEnumerator GetClosestPoiOfType(
            PoiType poiType,
            Vector3 startPoint,
            CoroutineResponse<Vector3?> result,
            SearchType searchType = SearchType.BY_ROADS_AND_DISTANCE,
            List<Incident> incidents = null) {
            yield return POI.GetClosestPoiOfType(poiType, startPoint, result, searchType, incidents);
        }

        public Location GetClosestPoiOfTypeByDistance(PoiType poiType, Vector3 startPoint) {
            return new Location(this, POI.GetClosestPoiOfTypeByDistance(poiType, startPoint), poiType);
        }

        public NavConnection GetRoadAtPosition(Vector3 position) {
            return POI.GetClosestRoad(position);
        }

        /// <summary>
        /// A duplicate scene is only logged, and no events are raised for it.
        /// </summary>
        public void RegisterScene(Scene scene) {
            if (!scenes.Add(scene)) {
                Debug.LogWarning("Trying to add scene " + scene.name + " to area " + DistrictBounds.Name +
                                 " but it already exists in hashset. This should not happen");
            }
            else {
                // While scenes are hidden, the first scene re-runs ToggleMergedScenes(true) to
                // gather all tags; later scenes are attached alone at y offset -0.5 with order 0.
                if (scenes.Count == 1 && hideScenes) {
                    ToggleMergedScenes(true);
                }
                else if (hideScenes) {
                    scene.AttachTagToMergedScene(mergedScenes.transform, new Vector3(0, -0.5f, 0),
                        0);
                }

                if (DistrictDispatcher != null) DistrictDispatcher.AddScene(scene);
                SceneCountChanged.Invoke(scenes.Count);
                OnDistrictDataInfoNeedUpdate?.Invoke();
                // This hook keeps listeners of the info event, such as InterventionCount readers,
                // updated when the player reacts.
                scene.OnPlayerReacted += SceneOnPlayerReacted;
            }
        }

        public void UnregisterScene(Scene scene) {
            // Unity's overloaded check is true for a destroyed component; here it only logs and
            // the method continues.
            if (this == null) {
                Debug.LogError("this is null in UnregisterScene");
            }

            if (scene == null) {
                Debug.LogError("scene is null in UnregisterScene");
                return;
            }

            // Removing a scene that is not in the set still raises the count and info events.
            if (DistrictDispatcher != null) DistrictDispatcher.RemoveScene(scene);
            if (scenes != null) {
                scenes.Remove(scene);
                if (SceneCountChanged != null) {
                    SceneCountChanged.Invoke(scenes.Count);
                }
            }
            else {
                Debug.LogError("this.scenes == null you loading gamein duty this is problem");
            }

            OnDistrictDataInfoNeedUpdate?.Invoke();
            scene.OnPlayerReacted -= SceneOnPlayerReacted;
        }

        private void SceneOnPlayerReacted(Scene scene) {
            OnDistrictDataInfoNeedUpdate?.Invoke();
        }

        public void ToggleMergedSecenesOff() {
            this.ToggleMergedScenes(false);
        }

        /// <summary>
        /// Hiding gathers squad tags and scene tags onto the marker. Showing detaches them only if
        /// the marker is active, so a repeated false call only sets the flag.
        /// </summary>
        public void ToggleMergedScenes(bool hideScenes) {
            if (mergedScenes == null) {
                return;
            }
            

            if (hideScenes) {
                this.AttachSquadTagsToMergedScene();
                this.MoveScenesToMergedScene();
            }

            if (!hideScenes && mergedScenes.activeSelf) {
                this.DetachSquadTagsFromMergedScene();
                this.MoveScenesFromMergedScene();
            }

            this.hideScenes = hideScenes;
            mergedScenes.gameObject.SetActive(hideScenes);
        }

        /// <summary>
        /// The set ignores a duplicate unit, but the unit is still reassigned and the events fire
        /// again; only units controlled by the dispatcher are handed to it.
        /// </summary>
        public void RegisterUnit(Unit unit) {
            units.Add(unit);
            unit.AssignToDistrict(this);
            if (DistrictDispatcher != null) {
                if (unit.ControlledByDispatcher) {
                    DistrictDispatcher.AddUnit(unit);
                }
            }

            if (OnUnitsChanged != null) {
                OnUnitsChanged(units);
            }

            OnDistrictDataInfoNeedUpdate?.Invoke();
        }

        /// <summary>
        /// Returns quietly for a destroyed district, a cleared units set, or a unit that is not in
        /// the set.
        /// </summary>
        public void UnregisterUnit(Unit unit) {
            if (this == null) {
                return ;
            }
            
            if (units == null) {
                Debug.LogWarning("District units is null");
                return ;
            }

            if (units.Contains(unit)) {
                units.Remove(unit);
                if (DistrictDispatcher != null) {
                    // The unit's district link is cleared only when a dispatcher exists.
                    DistrictDispatcher.RemoveUnit(unit);
                    unit.AssignToDistrict(null);
                }

                if (OnUnitsChanged != null) {
                    OnUnitsChanged(units);
                }

                OnDistrictDataInfoNeedUpdate?.Invoke();
            }
        }

        /// <summary>
        /// An existing dispatcher is removed first with destroyFace false, because the face is
        /// replaced right away with the new dispatcher person.
        /// </summary>
        public void AssignDispatcher(DistrictDispatcher districtDispatcher) {
            if (DistrictDispatcher != null) {
                RemoveDispatcher(false);
            }

            radioTooltip.SetFaceDispatcher(districtDispatcher.Controller.DispatcherPerson);
            DistrictDispatcher = districtDispatcher;
            DispatcherChanged.Invoke(DistrictDispatcher.Controller.DispatcherPerson);
            InvokeEventSetSortingOrderChange();
        }

        /// <summary>
        /// Detaches this area from the dispatcher's person, clears the field, notifies with null,
        /// and raises the sorting event because Compare depends on the dispatcher.
        /// </summary>
        public void RemoveDispatcher(bool destroyFace = true) {
            if (DistrictDispatcher == null) {
                return;
            }

            if (destroyFace) {
                radioTooltip.RemoveDispatcherFace();
            }

            DistrictDispatcher.Controller.DispatcherPerson.RemoveArea(this);
            DistrictDispatcher = null;
            DispatcherChanged.Invoke(null);
            InvokeEventSetSortingOrderChange();
        }

        /// <summary>
        /// Keeps its own set of connections and passes the same list on to the POI store.
        /// </summary>
        public void AssignNavConnectionToPoi(List<NavConnection> navConnections) {
            foreach (NavConnection navConnection in navConnections) {
                NavConnections.Add(navConnection);
            }

            POI.AddNavConnections(navConnections);
        }

        /// <summary>
        /// Compares squared distances to avoid a square root; a range of 3 keeps connections within
        /// squared distance 9.
        /// </summary>
        public NavConnection[] GetNavConnectionsInRange(Vector3 pos, float range) {
            List<NavConnection> result = new List<NavConnection>();

            foreach (var n in POI.GetNavConnections()) {
                if ((n.GetPoint() - pos).sqrMagnitude <= range * range) {
                    result.Add(n);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Tags stack upward from -0.27 in steps of 0.2 while order counts down from the unit
        /// count; three units get y -0.27, -0.07 and 0.13 with orders 3, 2 and 1.
        /// </summary>
        private void AttachSquadTagsToMergedScene() {
            var posOffset = new Vector3(0, -0.27f, 0);
            const float tagYOffset = 0.2f;
            var order = units.Count;

            foreach (Unit unit in units.Where(unit => unit != null)) {
                unit.AttachTagToMergedScene(mergedScenes.transform, posOffset, order);
                posOffset.y += tagYOffset;
                order--;
            }
        }

        private void DetachSquadTagsFromMergedScene() {
            foreach (Unit unit in units.Where(unit => unit != null)) {
                unit.DetachTagFromMergedScene();
            }
        }

        /// <summary>
        /// All scene tags share a zero offset, and their order counts down from the unit count, not
        /// the scene count.
        /// </summary>
        private void MoveScenesToMergedScene() {
            var num = units.Count;
            var posOffset = new Vector3(0, 0, 0);
            foreach (Scene scene in scenes.Where(scene => scene != null)) {
                scene.AttachTagToMergedScene(mergedScenes.transform, posOffset, num);
                num--;
            }
        }

        private void MoveScenesFromMergedScene() {
            foreach (Scene scene in scenes.Where(scene => scene != null)) {
                scene.DetachTagFromMergedScene();
            }
        }

        /// <summary>
        /// Each border gets its own material instance through .material, and its width is the
        /// camera distance passed to MathUtils.Remap with the ranges 0.3–41 and 0.15–1.
        /// </summary>
        public void ChangeLineWidth(float cameraDistance) {
            if (!borderRenderers.IsNullOrEmpty()) {
                var normalizedL =
                    MathUtils.Remap(cameraDistance, 0.3f,
                        41f, 0.15f,
                        1);
                for (var i = 0; i < borderRenderers.Count; i++) {
                    borderRenderers[i].material.SetFloat(WIDTH_PROP, normalizedL);
                }
            }
        }

        /// <summary>
        /// Uses sharedMaterial, so the change reaches every renderer sharing that material. A color
        /// sets the selected queue; null restores the default color and resets the queue only while
        /// the area polygon is hidden.
        /// </summary>
        public void ChangeBorderColor(Color? color = null) {
            if (!borderRenderers.IsNullOrEmpty()) {
                for (int i = 0; i < borderRenderers.Count; i++) {
                    if (color != null) {
                        borderRenderers[i].sharedMaterial.SetColor(COLOR_PROP, color.Value);
                        borderRenderers[i].sharedMaterial.renderQueue = SelectedRenderQueue;
                    }
                    else {
                        borderRenderers[i].sharedMaterial.SetColor(COLOR_PROP, defaultBoarderColor);
                        if (renderedPolygonGameObject == null || !renderedPolygonGameObject.enabled) {
                            borderRenderers[i].sharedMaterial.renderQueue = DefaultRenderQueue;
                        }
                    }
                }
            }
        }

        public int GetNumberOfUnits(ObjectType type) {
            return units.Count(u => u.Squad.Type == type);
        }

        public void InvokeEventSetSortingOrderChange() {
            if (SetSortingOrderChange != null) {
                SetSortingOrderChange();
            }
        }

        /// <summary>
        /// Districts with a dispatcher sort before those without one. Under the same controller
        /// they sort by name; otherwise by the difference in OrderInList, so 3 and 1 give 2 and
        /// place x after y.
        /// </summary>
        public int Compare(District x, District y) {
            // When in district dispatcher naming officer name or index order 
            if (x == y) {
                return 0;
            }

            if (x.DistrictDispatcher != null) {
                if (y.DistrictDispatcher != null) {
                    if (x.DistrictDispatcher.Controller == y.DistrictDispatcher.Controller) {
                        //if it is the same controller => sort by name
                        return x.DistrictName.CompareTo(y.DistrictName);
                    }
                    else {
                        return x.DistrictDispatcher.Controller.DispatcherPerson.OrderInList -
                               y.DistrictDispatcher.Controller.DispatcherPerson.OrderInList;
                    }
                }
                else {
                    return int.MinValue;
                }
            }
            else if (y.DistrictDispatcher != null) {
                return int.MaxValue;
            }

            //when dispatcher is null sort by name description
            return x.DistrictName.CompareTo(y.DistrictName);
        }
        
        public void ShowDispatcherFace() {
            if (radioTooltip != null) {
                radioTooltip.ShowDispatcherFace();
            }
        }

        public void HideDispatcherFace() {
            if (radioTooltip != null) {
                radioTooltip.HideDispatcherFace();
            }
        }

        /// <summary>
        /// Checks whether the static destroy event still has handlers; the cleanup methods set it
        /// to null.
        /// </summary>
        public static void VerifyHandlers() {
            VerifyEventHandlers.VerifyUnhooked(OnDistrictDestroy, "OnDistrictDestroy");
        }
    }
}
