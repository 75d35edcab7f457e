/*
 * Turns one tile's parsed map data into Unity scene objects under the city's transform. Roads
 * become lazily initialised traffic scalers keyed by route id, while buildings and construction
 * areas become deferred proxies whose factory lambdas build meshed GameObjects only when the LOD
 * system activates them. CreateShapes is the coroutine that drives the work in a fixed order:
 * containers first, then highways, construction areas, built-in models, optional cleanup and
 * buildings, yielding whenever a frame budget is spent. Meshes become objects in addGameObject,
 * which enforces a per-parent child limit and applies the shared layer and render settings.
 */
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Vert = System.UInt16;
using UnityEngine;
using com.drarezo.worldmaker.data;
using System.Threading;
using Pathfinding;
using com.drarezo.worldmaker.rendering;
using com.drarezo.worldmaker.data.traffic;
using com.drarezo.utilities.debug;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;

namespace com.drarezo.worldmaker.builder
{
    public class CityGeometryBuilder
    {
        #region serializable Options
        /// <summary>
        /// Serializable so Unity can store and show it; CreateShapes reads it alongside the
        /// matching config flags.
        /// </summary>
        [System.Serializable]
        public class Options
        {
            /// <summary>
            /// When true, CreateShapes activates every construction-area and building proxy at once
            /// and hands an empty list to the LOD system; the config flag of the same name has the
            /// same effect, and either one is enough.
            /// </summary>
            public bool noBuildingLod = false;
        }
        #endregion
            
        /// <summary>
        /// CreateShapes passes WAY, CONSTRUCTION and BUILDING; a prefix reaches object names only
        /// through GenerateLines and GenerateFlatAreas, since buildings and construction areas are
        /// created with an empty name.
        /// </summary>
        public const string WAY_PREFIX = "way";
        public const string BUILDING_PREFIX = "building";
        public const string WATERWAY_PREFIX = "waterWay";
        public const string WATERAREA_PREFIX = "waterArea";
        public const string RAILWAY_PREFIX = "railway";
        public const string TRAMWAY_PREFIX = "tramway";
        public const string AEROWAYS_PREFIX = "aeroway";
        public const string CONSTRUCTION_PREFIX = "construction";
        /// <summary>
        /// Read from config once per builder. Zero or less disables the limit; otherwise creation
        /// is refused once the parent has more children than this. For example, with 100, the 101st
        /// child is still added, and the check refuses from then on.
        /// </summary>
        private int objectsInGroupLimit = Config.instance.devConfig.cityGeometry.maxObjectsInGroup;
        /// <summary>
        /// Added to each construction-area object's local position after addGameObject has placed
        /// it.
        /// </summary>
        private static Vector3 epsiloneMoveConstruction = new Vector3(0.01f, 0f, 0f);
        private CityTileMap city;
        /// <summary>
        /// Forward-direction scalers keyed by route id; TrafficScalers2 holds the reverse-direction
        /// ones, which only two-way routes get.
        /// </summary>
        public Dictionary<long, TrafficScaler> TrafficScalers1 { get; private set; }
        public Dictionary<long, TrafficScaler> TrafficScalers2 { get; private set; }

        /// <summary>
        /// Root for CreateSubParent(name); it is the city's own transform.
        /// </summary>
        private Transform parentTransform;
        /// <summary>
        /// When set, GenerateBuilding attaches an Animator driven by the shared building controller
        /// and starts it with isShown true.
        /// </summary>
        public bool animations;

        /// <summary>
        /// The layer index is resolved once here so every mesh and traffic scaler this builder
        /// creates uses the same value.
        /// </summary>
        public CityGeometryBuilder(CityTileMap city)
        {
            parentTransform = city.transform;
            this.city = city;
            cityGeometryLayerIndex = LayerMask.NameToLayer("CityGeometry");
            TrafficScalers1 = new Dictionary<long, TrafficScaler>();
            TrafficScalers2 = new Dictionary<long, TrafficScaler>();
        }

        /// <summary>
        /// Creates an empty, named container under the city transform.
        /// </summary>
        private Transform CreateSubParent(string name)
        {
            GameObject gameObject = new GameObject();
            gameObject.transform.parent = parentTransform;
            gameObject.name = name;

            return gameObject.transform;
        }

        /// <summary>
        /// Same as above, but under any given transform.
        /// </summary>
        private Transform CreateSubParent(string name, Transform transform)
        {
            GameObject gameObject = new GameObject();
            gameObject.transform.parent = transform;
            gameObject.name = name;

            return gameObject.transform;
        }

        /// <summary>
        /// Must run as a coroutine so that the nested IEnumerators it yields are run to completion
        /// in order. Between stages it yields one frame when more than 1/15 s (about 67 ms) of real
        /// time has passed since the last yield; the nested generators use their own
        /// generationFrameTime budget instead.
        /// </summary>
        public IEnumerator CreateShapes(CityData cityData, IPosMapper posMapper, WorldMakerMaterials textures, Options options, GeoTile startTile, GeoTile endTilePlus1, float metersScaler = 1)
        {
            float timeLastFrame = Time.realtimeSinceStartup;
            float timeCheck = 1f / 15;

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            // The start time in milliseconds; the elapsed time is reported at the end.
            long msStart = (long)(Time.realtimeSinceStartup * 1000);

            // These two containers are stored on the city so other code can reach them; the other
            // four stay local to this run.
            city.buildingParent = CreateSubParent("buildings");
            city.buildingSpecjalParent = CreateSubParent("buildingSpecjal");
            Transform highwaysParent = CreateSubParent("highways");
            Transform constructionAreasParent = CreateSubParent("constructionAreas");
            Transform lodParent = CreateSubParent("LOD");
            Transform lodParentConstructionAreas = CreateSubParent("LODconstructionAreas");

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }
            // Added before any scaler is created under this container.
            highwaysParent.gameObject.AddComponent<HighwaysParent>();

            // Runs synchronously apart from its final one-frame yield, and fills TrafficScalers1
            // and TrafficScalers2.
            yield return GenerateHighwaysRoadClassBigerThan0(cityData.highways, textures.wayMaterial, WAY_PREFIX, highwaysParent);

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            // A null array skips both the construction-area proxies and their LOD container setup.
            if (cityData.constructionAreas != null)
            {
                List<IGameObjectProxy> lodObjects = new List<IGameObjectProxy>();
                // A coroutine cannot return a value, so the list comes back through
                // response.responseObject, which is set only after the generator finishes.
                CoroutineResponse<List<IGameObjectProxy>> response = new CoroutineResponse<List<IGameObjectProxy>>();
                yield return GenerateConstructionAreas(cityData.constructionAreas, textures.urbanAreaMaterial, CONSTRUCTION_PREFIX, posMapper, constructionAreasParent, response);
                lodObjects.AddRange(response.responseObject);

                if (options.noBuildingLod || Config.instance.devConfig.cityGeometry.noBuildingLod)
                {
                    lodObjects.ForEach(o => o.Activate());
                    lodObjects.Clear();
                }

                // Passes half the configured quad size; with eager activation above, the list is
                // empty by now.
                yield return LodSentinel.BuildLodSystem(lodObjects, Config.instance.devConfig.cityGeometry.quadSize / 2, lodParentConstructionAreas);
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            //spawnow modeli dla startTile w buildingSpecjalParent

            if (startTile != null)
            {
                // Skipped when startTile is null; endTilePlus1 is passed through unchanged.
                BuiltinModelsSpawner builtinModelsSpawner = new BuiltinModelsSpawner();
                builtinModelsSpawner.Spawn(startTile, endTilePlus1, city.buildingSpecjalParent, posMapper);
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            // With 3D buildings off in player options, CleanStaticLocal is called on every
            // non-null model and construction area; null entries are skipped.
            if (!Config.instance.playerConfig.options.gameplay.showBuildings3d)
            {
                Debug.Log("Clean buildings models and constructionAreas");
                if (cityData.models != null)
                {
                    foreach (FixedModel model in cityData.models)
                    {
                        if (model != null) model.CleanStaticLocal();
                    }
                }

                if (cityData.constructionAreas != null)
                {
                    foreach (OsmPolygon constructionArea in cityData.constructionAreas)
                    {
                        if (constructionArea != null) constructionArea.CleanStaticLocal();
                    }
                }
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            // Declared outside the if so the building LOD system is always built, with an empty
            // list when Vars.SHOW_BUILDINGS is false.
            List<IGameObjectProxy> lodObjects1 = new List<IGameObjectProxy>();
            if (Vars.SHOW_BUILDINGS)
            {
                CoroutineResponse<List<IGameObjectProxy>> response = new CoroutineResponse<List<IGameObjectProxy>>();
                yield return GenerateBuildings(cityData.buildings, textures.urbanAreaMaterial, BUILDING_PREFIX, posMapper, metersScaler, city.buildingParent, response);
                lodObjects1.AddRange(response.responseObject);

                if (options.noBuildingLod || Config.instance.devConfig.cityGeometry.noBuildingLod)
                {
                    lodObjects1.ForEach(o => o.Activate());
                    lodObjects1.Clear();
                }
            }
            yield return LodSentinel.BuildLodSystem(lodObjects1, Config.instance.devConfig.cityGeometry.quadSize / 2, lodParent);

            long msElapsed = (long)(Time.realtimeSinceStartup * 1000) - msStart;
            // The timing is sent only when the GameStateManager singleton and its GaV4 both exist.
            // The value passed is milliseconds times 1000, so a 2.5 s run sends 2,500,000.
            if (MonoBehaviourSingleton<GameStateManager>.instance != null
                && MonoBehaviourSingleton<GameStateManager>.instance.GaV4 != null)
            {
                MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogTiming("Worldmaker", (msElapsed) * 1000, "createShapes", string.Empty);
            }
            else
            {
                Debug.LogWarning("GA event not sent - createShapes");
            }
        }


        /// <summary>
        /// For each model, loads a prefab from Resources at "Models/buildings/" plus the model name
        /// and instantiates it under the special parent. The clone is named model-name-counter and
        /// placed at the model's first world coordinate. The counter starts at 1 and counts every
        /// entry, so missing prefabs leave gaps in the numbering.
        /// </summary>
        private void GenerateModels(FixedModel[] models, Transform buildingParent, Transform buildingParentSpecjal)
        {
            int cntr = 0;
            foreach (FixedModel model in models)
            {
                cntr++;
                GameObject prefab = Resources.Load<GameObject>("Models/buildings/" + model.modelName);
                if (model == null)
                {
                    Debug.LogWarningFormat("No building model with name {0}", model.modelName);
                    continue;
                }
                if (prefab != null)
                {
                    var go = UnityEngine.Object.Instantiate(prefab, buildingParentSpecjal);
                    go.name = string.Format("model-{0}-{1}", model.modelName, cntr);
                    go.transform.position = model.worldCoordinates[0];
                }
                else
                    Debug.LogError("missing prefab building model.modelName=" + model.modelName);
            }
        }

        /// <summary>
        /// Meshes are generated eagerly here, with two-sided walls and no roof, while the
        /// GameObject is built only when the proxy's factory runs. It yields when more than
        /// generationFrameTime has passed since the last yield. A null entry keeps the proxy point
        /// at the origin.
        /// </summary>
        private IEnumerator GenerateConstructionAreas(OsmPolygon[] constructionAreas, Material material, string prefix, IPosMapper posMapper, Transform parent, CoroutineResponse<List<IGameObjectProxy>> response)
        {
            float timer = Time.realtimeSinceStartup;
            float frameTime = Config.instance.devConfig.cityGeometry.generationFrameTime;
            List<IGameObjectProxy> result = new List<IGameObjectProxy>(constructionAreas.Length);
            for (int i=0; i < constructionAreas.Length; i++)
            {
                if (Time.realtimeSinceStartup - timer > frameTime)
                {
                    yield return null;
                    timer = Time.realtimeSinceStartup;
                }
                PreparedMesh constructionAreaMesh = Polygons.GenerateMesh(constructionAreas[i], posMapper, new Polygons.Config().setTwoSidedWalls(true).setRoofType(Polygons.RoofType.NONE));
                Vector3 point = Vector3.zero;
                if (constructionAreas[i] != null)
                {
                    point = constructionAreas[i].GetPoint();
                }
                // Copied into a per-iteration local because a C# for-loop variable is shared
                // across iterations; capturing constructionAreas[i] directly would make every
                // deferred lambda read the final index.
                OsmPolygon constructionArea = constructionAreas[i];
                result.Add(new BuildingGameObjectProxy(
                    () =>
                    {
                        return GenerateConstructionArea(constructionAreaMesh, material, constructionArea, parent);
                    },
                    point));
            }
            response.responseObject = result;
        }

        /// <summary>
        /// Returns null when the mesh is null or addGameObject refuses because the child limit is
        /// reached; only a created object gets the offset and the ConstructionAreaBuilder pass.
        /// </summary>
        private GameObject GenerateConstructionArea(PreparedMesh constructionAreaMesh, Material material, OsmPolygon osmBuilding, Transform parent)
        {
            GameObject gameObject = null;
            if (constructionAreaMesh != null)
            {
                gameObject = addGameObject(constructionAreaMesh, string.Empty, material, osmBuilding.meta, parent);

                if (gameObject != null)
                {
                    gameObject.transform.localPosition += epsiloneMoveConstruction;

                    ConstructionAreaBuilder.buildConstructionArea(osmBuilding, gameObject.transform);
                }
            }
            return gameObject;
        }

        /// <summary>
        /// One-way routes get only a forward scaler; two-way routes get a forward and a reverse
        /// one. Every route is taken, with no road-class filter.
        /// </summary>
        private IEnumerator GenerateHighways(IEnumerable<OsmRoute> highways, Material material, string prefix, Transform parent)
        {
            foreach (OsmRoute route in highways)
            {
                if (Navigation.IsOneWay(route))
                {
                    addHighwayTrafficScaler(route, parent, false);
                } else
                {
                    addHighwayTrafficScaler(route, parent, false);
                    addHighwayTrafficScaler(route, parent, true);
                }
            }
            yield return null;
        }

        /// <summary>
        /// Same as GenerateHighways, but takes only routes with roadClass of 0 or more, so a route
        /// with class 0 is included and negative classes are skipped.
        /// </summary>
        private IEnumerator GenerateHighwaysRoadClassBigerThan0(OsmRoute[] highways, Material material, string prefix, Transform parent)
        {
            foreach (OsmRoute route in highways)
            {
                if (route.roadClass >= 0)
                {
                    if (Navigation.IsOneWay(route))
                    {
                        addHighwayTrafficScaler(route, parent, false);
                    }
                    else
                    {
                        addHighwayTrafficScaler(route, parent, false);
                        addHighwayTrafficScaler(route, parent, true);
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Worker-thread entry point. It fills data so that index i matches highways[i]. If
        /// CityTileMap.END_THREADS is raised, it returns early and leaves the remaining entries
        /// null.
        /// </summary>
        private void GenerateHighwaysMeshesThread(object obj)
        {
            WayMeshGenerationData generationData = (WayMeshGenerationData)obj;
            if (generationData == null)
            {
                return;
            }

            generationData.data = new HighwayData[generationData.highways.Length];

            for (int i = 0; i < generationData.highways.Length; i++)
            {
                if (CityTileMap.END_THREADS)
                {
                    return;
                }

                HighwayData data = new HighwayData { osmRoute = generationData.highways[i] };

                // Both counts are clamped to at least 1, so a route reporting 0 lanes still gets a
                // visible width.
                long lanesF = Math.Max(1, generationData.highways[i].lanesForward);
                long lanesR = Math.Max(1, generationData.highways[i].lanesReverse);

                // A one-way route gets a single mesh spanning 0 to 1, with a width of 0.005 per
                // forward lane.
                if (generationData.allOneWay || Navigation.IsOneWay(generationData.highways[i]))
                {
                    data.wayFwd = Ways.GenerateMesh(
                        generationData.highways[i],
                        $"{generationData.prefix}{i}-f",
                        0.005f * lanesF,
                        0,
                        1,
                        -1,
                        lanesF);
                }
                else
                {
                    // Both halves share the total width. For example, lanesForward 2 and
                    // lanesReverse 0 clamp to 2 and 1, giving 0.015 for both meshes, with the
                    // forward half spanning 0 to 0.5 and the reverse half spanning 0.5 to 1.
                    float allLanes = lanesF + lanesR;
                    data.wayFwd = Ways.GenerateMesh(
                        generationData.highways[i],
                        $"{generationData.prefix}{i}-f",
                        0.005f * allLanes,
                        0,
                        0.5f,
                        -1,
                        lanesF);

                    data.wayRev = Ways.GenerateMesh(
                        generationData.highways[i],
                        $"{generationData.prefix}{i}-r",
                        0.005f * allLanes,
                        0.5f,
                        1,
                        1,
                        lanesR);
                }

                generationData.data[i] = data;
            }
        }

        /// <summary>
        /// Builds one 0.005-wide mesh per line and skips null meshes, but the array can still hold
        /// nulls when addGameObject hits the child limit.
        /// </summary>
        private GameObject[] GenerateLines(OsmLine[] highways, Material material, string prefix, Transform parent)
        {
            List<GameObject> lines = new List<GameObject>();
            for (int i = 0; i < highways.Length; i++)
            {
                PreparedMesh highwaysMesh = Ways.GenerateMesh(
                    highways[i],
                    $"{prefix}{i}",
                    0.005f,
                    0,
                    1,
                    1,
                    1);

                if (highwaysMesh != null)
                {
                    lines.Add(addGameObject(highwaysMesh, prefix, material, highways[i].meta, parent));
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Unlike construction areas, mesh generation itself is deferred into the factory; only
        /// GetPoint is evaluated now, to place the proxy. The response is filled after the loop.
        /// </summary>
        private IEnumerator GenerateBuildings(
            OsmBuilding[] buildings,
            Material material,
            string prefix,
            IPosMapper posMapper,
            float metersScaler,
            Transform parent,
            CoroutineResponse<List<IGameObjectProxy>> response)
        {
            float timer = Time.realtimeSinceStartup;
            float frameTime = Config.instance.devConfig.cityGeometry.generationFrameTime;
            List<IGameObjectProxy> result = new List<IGameObjectProxy>(buildings.Length);
            for (int i = 0; i < buildings.Length; i++)
            {
                if (Time.realtimeSinceStartup - timer > frameTime)
                {
                    yield return null;
                    timer = Time.realtimeSinceStartup;
                }

                // A per-iteration copy, so each lambda captures its own building instead of the
                // shared loop index.
                OsmBuilding building = buildings[i];
                result.Add(new BuildingGameObjectProxy(
                    () =>
                    {
                        return GenerateBuilding(building, material, prefix, posMapper, metersScaler, parent);
                    },
                    building.GetPoint()));
            }

            response.responseObject = result;
        }

        /// <summary>
        /// Static caches shared by every builder: the controller is loaded by the first animated
        /// building, and the parameter hash is computed once.
        /// </summary>
        private static RuntimeAnimatorController ctrlBuilding = null;
        private static int? isShowHash = null;
        /// <summary>
        /// The base altitude is minHeight times metersScaler when minHeight is positive, otherwise
        /// 0; for example, minHeight 6 with scaler 0.5 gives 3. Dome roofs get an extra pass on the
        /// created object. Returns null when the mesh is null or the child limit is reached.
        /// </summary>
        private GameObject GenerateBuilding(OsmBuilding building, Material material, string prefix, IPosMapper posMapper, float metersScaler, Transform parent)
        {
            float altZero = 0f;
            if (building.minHeight > 0)
            {
                altZero = building.minHeight * metersScaler;
            }

            PreparedMesh buildingMesh = Polygons.GenerateMesh(building, posMapper, new Polygons.Config().setAltZero(altZero));
            if (buildingMesh != null)
            {
                GameObject gameObject = addGameObject(buildingMesh, string.Empty, material, building.meta, parent);

                if (gameObject != null && Roofs.IsDome(building.roofShape))
                {
                    Roofs.Dome(building, gameObject);
                }

                if (animations && gameObject != null)
                {
                    Animator animator = gameObject.AddComponent<Animator>();

                    if (ctrlBuilding == null)
                        ctrlBuilding = Resources.Load<RuntimeAnimatorController>("Animations/building");
                    animator.runtimeAnimatorController = ctrlBuilding;
                    isShowHash = isShowHash ?? Animator.StringToHash("isShown");
                    animator.SetBool(isShowHash.Value, true);
                }
                return gameObject;
            }
            return null;
        }

        /// <summary>
        /// Meshes are built on a worker thread while this coroutine polls every 0.1 s, keeping the
        /// main thread free. Any exception captured there is logged and rethrown here; GameObjects
        /// are then created on the main thread under the frame budget, skipping null meshes.
        /// meshes[i] pairs with areas[i] for metadata.
        /// </summary>
        private IEnumerator GenerateFlatAreas(OsmPolygon[] areas, Material material, string prefix, IPosMapper posMapper, Transform parent)
        {
            AreaMeshGenerationData generationData = new AreaMeshGenerationData
            {
                areas = areas,
                prefix = prefix,
                posMapper = posMapper
            };

            Thread generationThread = new Thread(GenerateAreasMeshesThread);
            generationThread.Start(generationData);
            WaitForSeconds wait = new WaitForSeconds(0.1f);

            while (generationThread.IsAlive)
            {
                yield return wait;
            }

            if (generationData.exception != null)
            {
                Debug.LogException(generationData.exception);
                if (generationData.exception is StackOverflowException)
                {
                    throw new Exception("My Stack overflow CityGeometryBuilder");
                }
                throw generationData.exception;
            }

            if (!generationData.meshes.IsNullOrEmpty())
            {
                float timer = Time.realtimeSinceStartup;
                float frameTime = Config.instance.devConfig.cityGeometry.generationFrameTime;
                for (int i = 0; i < generationData.meshes.Length; i++)
                {
                    if (Time.realtimeSinceStartup - timer > frameTime)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }
                    if (generationData.meshes[i] != null)
                    {
                        addGameObject(generationData.meshes[i], prefix, material, generationData.areas[i].meta, parent);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions are stored in generationData instead of escaping the worker thread, so the
        /// waiting coroutine can rethrow them on the main thread.
        /// </summary>
        private void GenerateAreasMeshesThread(object obj)
        {
            AreaMeshGenerationData generationData = (AreaMeshGenerationData)obj;
            if (generationData == null)
            {
                return;
            }
            try
            {
                generationData.meshes = new PreparedMesh[generationData.areas.Length];
                for (int i = 0; i < generationData.areas.Length; i++)
                {
                    generationData.meshes[i] = Polygons.GenerateMesh(generationData.areas[i], generationData.posMapper, new Polygons.Config());
                }
            }
            catch (Exception e)
            {
                generationData.exception = e;
            }
        }


        #region local methods
        /// <summary>
        /// Returns null without creating anything once the parent is over the child limit. Metadata
        /// is copied into an OsmMeta component, and shadows and light probes are switched off.
        /// Layer and static flag come from config, and ShowNormals is added only in debug mode.
        /// </summary>
        private GameObject addGameObject(PreparedMesh msh, string name, Material material, string[] metadata, Transform parent)
        {
            if (parent.childCount > objectsInGroupLimit && objectsInGroupLimit > 0)
            {
                return null;
            }
            Mesh mesh = msh.ToUnityMesh();

            GameObject gameObject = new GameObject(name);

            if (metadata != null)
            {
                OsmMeta osmMeta = gameObject.AddComponent<OsmMeta>();
                osmMeta.Metadata = metadata.ToList(); // building metadata
            }

            gameObject.transform.parent = parent;
            // Setting position after parenting places the object at the mesh's world translation
            // regardless of the parent's transform.
            gameObject.transform.position = msh.Translate;

            var renderer = gameObject.AddComponent<MeshRenderer>();
            if (material != null)
            {
                renderer.material = material;
            }

            var filter = gameObject.AddComponent<MeshFilter>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            filter.sharedMesh = mesh;
            // Recomputes bounds from the assigned vertices so culling uses the actual extent.
            mesh.RecalculateBounds();

            if (Config.instance.devConfig.cityGeometry.debugNormal)
            {
                ShowNormals showNormals = gameObject.AddComponent<ShowNormals>();
            }

            gameObject.layer = cityGeometryLayerIndex;
            gameObject.isStatic = Config.instance.devConfig.cityGeometry.isStatic;
            return gameObject;
        }
        #endregion

        private int cityGeometryLayerIndex;


        /// <summary>
        /// Skipped once the parent is over the child limit. Forward scalers go to TrafficScalers1
        /// and reverse ones to TrafficScalers2; Dictionary.Add throws if a route id is already
        /// present, for example when the same route appears twice.
        /// </summary>
        private void addHighwayTrafficScaler(OsmRoute route, Transform parent, bool isReverse)
        {
            if (parent.childCount > objectsInGroupLimit && objectsInGroupLimit > 0)
            {
                return;
            }

            TrafficScaler trafficScaler = new TrafficScaler();
            trafficScaler.InitLazy(parent, route, isReverse);
            trafficScaler.layer = cityGeometryLayerIndex; 

            if (!isReverse)
            {
                TrafficScalers1.Add(route.id, trafficScaler);
            }
            else
            {
                TrafficScalers2.Add(route.id, trafficScaler);
            }
        }

        /// <summary>
        /// Handoff object for GenerateHighwaysMeshesThread; allOneWay forces a single forward mesh
        /// for every route.
        /// </summary>
        private class WayMeshGenerationData
        {
            public HighwayData[] data;
            public OsmRoute[] highways;
            public string prefix;
            public bool allOneWay;
        }

        /// <summary>
        /// wayRev stays null for one-way routes.
        /// </summary>
        private class HighwayData
        {
            public OsmRoute osmRoute;
            public PreparedMesh wayFwd;
            public PreparedMesh wayRev;
        }

        /// <summary>
        /// Handoff object for GenerateAreasMeshesThread: meshes is aligned index by index with
        /// areas, and exception is set if the worker fails.
        /// </summary>
        private class AreaMeshGenerationData
        {
            public PreparedMesh[] meshes;
            public OsmPolygon[] areas;
            public string prefix;
            public IPosMapper posMapper;
            public Exception exception;
        }
    }
}
