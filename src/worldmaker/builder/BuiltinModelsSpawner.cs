/*
 * Reads a JSON list of named building models with coordinates from Resources once, at
 * construction. Spawn keeps the models that fall strictly inside the range between two tiles, and
 * InstantiateModels places each matching prefab under a parent. Each model's latitude and
 * longitude are converted to Mercator meters, then mapped to scene space at ground altitude.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.worldmaker.builder
{
    public class BuiltinModels
    {
        public BuiltinModel[] models;
    }

    public class BuiltinModel
    {
        public string modelName;
        public float lat;
        public float lon;
    }


    public class BuiltinModelsSpawner
    {
        private readonly BuiltinModels builtinModels;

        public BuiltinModelsSpawner()
        {
            // load builtin building models
            builtinModels = utilities.Serializer.ParseJsonFast<BuiltinModels>(Resources.Load<TextAsset>("Models/buildings/builtinModels").bytes);
        }

        public void Spawn(GeoTile startTile, GeoTile endTile, Transform modelsParent, utilities.geo.IPosMapper posMapper)
        {
            var modelsToSpawn = new List<BuiltinModel>();
            foreach (var model in builtinModels.models)
            {
                // All bounds are exclusive, and latitude is compared against the negated tile
                // latitudes. For example, startTile.lat = -52 and endTile.lat = -51 accept model
                // latitudes between 51 and 52.
                if (model.lon > startTile.lon && model.lon < endTile.lon &&
                    model.lat > -endTile.lat && model.lat < -startTile.lat)
                {
                    modelsToSpawn.Add(model);
                }
            }
            // When nothing matches, the projection and resource loading are skipped entirely.
            if (modelsToSpawn.Count > 0)
            {
                InstantiateModels(modelsToSpawn, modelsParent, posMapper);
            }
        }

        public void InstantiateModels( List<BuiltinModel> modelsToSpawn, Transform modelsParent, utilities.geo.IPosMapper posMapper )
        {
            var projection = new MercatorProjection();
            var counter = 0;
            foreach (var model in modelsToSpawn)
            {
                var loadedModel = Resources.Load<GameObject>("Models/buildings/" + model.modelName);
                // The counter advances even for a missing prefab, so each suffix matches the
                // model's position in the list; the second entry is always named "-2".
                counter++;

                if (loadedModel != null)
                {
                    var loadedModelInstance = Object.Instantiate(loadedModel, modelsParent);
                    loadedModelInstance.name = string.Format("model-{0}-{1}", model.modelName, counter);
                    // Projected latitude goes in as the first argument and longitude as the
                    // second, and the result is assigned as a world position.
                    loadedModelInstance.transform.position = posMapper.toUnitySpace(
                        projection.projLatToMeters(model.lat),
                        projection.projLonToMeters(model.lon),
                        0);
                }
                else
                {
                    // A missing prefab is only logged; the loop goes on with the remaining models.
                    Debug.LogError("missing prefab building model.modelName=" + model.modelName);
                }
            }
        }
    }
}
