/*
 * Picks random incidents for a city by first choosing a district, weighted by its share of the
 * total incident area times the sum of its incident popularities, and then choosing an incident
 * type inside that district. Init stores the city data and calls UpdatePopularity, which builds
 * one DistrictProbabilities per district by layering country overrides, district-type multipliers
 * and per-district popularities over the defaults, then drops types whose required POIs the
 * district lacks. Weather-time events rescale popularities through duty conditions until Deinit
 * unsubscribes. The type draw goes through DistinctIncidentGenerator, which re-draws to avoid
 * repeats and wraps WeightedIncidentGenerator, which can switch to the zombie pool. Incident
 * creation runs as coroutines, and a failed build removes that type from the district and draws
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.generator
{
    public class PerDistrictIncidentGenerator : IIncidentGenerator
    {
        /// <summary>
        /// Holds one district's incident popularities keyed by type, plus derived data: the
        /// district weight and the ids split into regular and zombie pools with their sums. Every
        /// change to Probabilities must be followed by Recalculate, or the pools and sums used for
        /// drawing go stale.
        /// </summary>
        public class DistrictProbabilities
        {
            /// <summary>
            /// Area share times summed popularity; the outer WeightedSet uses its absolute value.
            /// </summary>
            public float DistritctWeight;
            public District District;
            public float PopularitiesSum;
            public float ZombieSum;

            public Dictionary<string, float> IncidentTypes = new Dictionary<string, float>();
            public Dictionary<string, float> ZombieIncidents = new Dictionary<string, float>();
            public Dictionary<IncidentType, IncidentPopularities> Probabilities;
            /// <summary>
            /// Sum of DistrictIncidentArea over all districts, the denominator of the area share.
            /// </summary>
            public float TotalArea;

            /// <summary>
            /// Keeps the given dictionary itself, not a copy, so later removals and popularity
            /// changes act on it. A district without any override receives the same default
            /// dictionary that UpdatePopularity hands to every other such district.
            /// </summary>
            public DistrictProbabilities(District district, Dictionary<IncidentType, IncidentPopularities> probabilities, float totalArea)
            {
                District = district;
                Probabilities = probabilities;
                TotalArea = totalArea;

                Recalculate();
            }

            public void Recalculate()
            {
                var totalPopularities = Probabilities.Values.Sum(p => p.RecalculatedPopularity);
                var districtArea = District.DistrictIncidentArea;
                // Example: area 20 of a total 100, with popularities summing to 50, gives weight
                // 0.2 * 50 = 10.
                var densityScore = districtArea / TotalArea * totalPopularities;
                DistritctWeight = densityScore;

                IncidentTypes.Clear();
                ZombieIncidents.Clear();
                foreach (var prob in Probabilities)
                {
                    // Types with a positive lastDuty go to the zombie pool, which
                    // WeightedIncidentGenerator only draws from when the level has infecteds; all
                    // others form the regular pool.
                    if (prob.Key.lastDuty > 0)
                        ZombieIncidents.Add(prob.Key.id, prob.Value.RecalculatedPopularity);
                    else
                        IncidentTypes.Add(prob.Key.id, prob.Value.RecalculatedPopularity);
                }

                PopularitiesSum = IncidentTypes.Values.Sum();
                ZombieSum = ZombieIncidents.Values.Sum();
            }

            /// <summary>
            /// Each type's parsed tags rework its popularity object in place from the modifiers,
            /// then the pools and weight are rebuilt from the new values.
            /// </summary>
            public void ApplyDutyConditions(Dictionary<IncidentTagType, float> modifiers)
            {
                foreach (var p in Probabilities)
                {
                    var incidentType = p.Key;
                    incidentType.parsedTags.RecalculatePopularity(modifiers, p.Value);
                }

                Recalculate();
            }
            /// <summary>
            /// Removes the first type with that id and recomputes; an unknown id changes nothing.
            /// </summary>
            public void RemoveIncident(string id)
            {
                if (Probabilities.Any(kvp => kvp.Key.id == id))
                {
                    Probabilities.Remove(Probabilities.FirstOrDefault(kvp => kvp.Key.id == id).Key);
                    Recalculate();
                }
            }
            
            /// <summary>
            /// Skips Recalculate, so the caller must call it after a batch of removals and before
            /// the pools are read again.
            /// </summary>
            public void RemoveIncidentNoRecalc(string id)
            {
                Probabilities.Remove(Probabilities.FirstOrDefault(kvp => kvp.Key.id == id).Key);
            }
        }

        public static bool PiracyMode = false;

        private OperatorExpressions exp = new OperatorExpressions();

        private List<District> districts;
        private IncidentTypes incidentTypes;
        private List<CountryIncidents> countryIncidents;

        /// <summary>
        /// Weighted by the absolute district weight. UpdatePopularity replaces the whole set, so
        /// references taken earlier keep the old districts.
        /// </summary>
        public WeightedSet<DistrictProbabilities> districtIncidentData = new WeightedSet<DistrictProbabilities>(d => Mathf.Abs(d.DistritctWeight));

        private DutyConditions dutyConditions;
        private CityDataFuncLibrary cityFunc;
        private IncidentWithDistrictTypesMultiplier[] incidentsWithDistrictTypesMultiplier;


        public ILocationProvider LocationProvider;

        public System.Random rng;
        private IDistrictIncidentGenerator innerGenerator;

        /// <summary>
        /// customDistrictTypes replaces the multiplier table loaded from DistrictTypeListData.
        /// UpdatePopularity runs here, before rng is created, since it needs no randomness. A
        /// nonzero dev-config seed makes the draws repeatable; zero uses a default-seeded Random.
        /// Both generator layers share this rng.
        /// </summary>
        public void Init(List<District> districts, IncidentTypes incidentTypes, List<CountryIncidents> countryIncidents, CityDataFuncLibrary cityFunc, DutyConditions dutyConditions = null,
            IncidentWithDistrictTypesMultiplier[] customDistrictTypes = null)
        {
            this.incidentTypes = incidentTypes;
            this.districts = districts;
            this.countryIncidents = countryIncidents;
            this.dutyConditions = dutyConditions;
            this.cityFunc = cityFunc;
            incidentsWithDistrictTypesMultiplier = customDistrictTypes ?? DistrictTypeListData.Load().IncidentsWithDistrictTypesMultiplier;
            UpdatePopularity();

            LevelDataHelper.WeatherTimeChanged += UpdateWeatherTime;

            if (Singleton<Config>.instance.devConfig.incidents.seed != 0)
            {
                rng = new System.Random(Singleton<Config>.instance.devConfig.incidents.seed);
            }
            else
            {
                rng = new System.Random();
            }
            innerGenerator = new DistinctIncidentGenerator(new WeightedIncidentGenerator(rng));
        }

        /// <summary>
        /// Must be paired with Init; otherwise the static WeatherTimeChanged event keeps this
        /// generator referenced and keeps calling UpdateWeatherTime.
        /// </summary>
        public void Deinit()
        {
            LevelDataHelper.WeatherTimeChanged -= UpdateWeatherTime;
        }

        /// <summary>
        /// Without duty conditions the popularities stay as built. Otherwise modifiers for the
        /// given time are fetched per district and applied to that district's popularity objects.
        /// </summary>
        public void UpdateWeatherTime(int time)
        {
            if (dutyConditions == null)
                return;
            foreach (var dp in districtIncidentData.Elements)
            {
                dp.ApplyDutyConditions(dutyConditions.GetModifiers(time));
            }
        }

        /// <summary>
        /// True when any district still lists the id in either its regular or its zombie pool.
        /// Types removed for missing POIs or failed builds no longer count.
        /// </summary>
        public bool CanSpawnIncident(string id)
        {
            for (int i = 0; i < districtIncidentData.Elements.Count; i++)
            {
                if (districtIncidentData.Elements[i].IncidentTypes.ContainsKey(id))
                    return true;
            }

            for (int i = 0; i < districtIncidentData.Elements.Count; i++)
            {
                if (districtIncidentData.Elements[i].ZombieIncidents.ContainsKey(id))
                    return true;
            }

            return false;
        }

        IEnumerator GetNewIncidentInstance(CoroutineResponse<IncidentInstance> resultInstance)
        {
            yield return GetNewIncidentInstance(districtIncidentData, resultInstance);
        }

        /// <summary>
        /// Clears the response first so that every early exit reports null.
        /// </summary>
        IEnumerator GetNewIncidentInstance(WeightedSet<DistrictProbabilities> districtIncidentData, CoroutineResponse<IncidentInstance> resultInstance)
        {
            resultInstance.responseObject = null;

            var district = districtIncidentData.RandomElement();

            if (district == null)
            {
                yield break;
            }

            // Spreads the work over separate steps of the coroutine.
            yield return null;

            var incidentType = innerGenerator.GetNewIncidentType(district);

            if (incidentType == null)
            {
                yield break;
            }

            yield return NewIncidentByIdInDistrict(incidentType, district.District, true, resultInstance);

            // A failed build drops the type only from the chosen district, which also recomputes
            // that district's sums, then draws again from the same set. Each failure removes one
            // entry, so the retries end once a build succeeds or a draw yields no district or no
            // type.
            if (resultInstance.responseObject == null || resultInstance.responseObject.Failed)
            {
                Debug.Log("Failed to create incident: " + incidentType + ", removing and spawning next one...");
                district.RemoveIncident(incidentType);
                yield return GetNewIncidentInstance(districtIncidentData, resultInstance);
            }
            yield break;
        }

        public IEnumerator NewRandomIncident(CoroutineResponse<IncidentInstance> resultInstance)
        {
            yield return GetNewIncidentInstance(resultInstance);
        }

        /// <summary>
        /// Finds the districts whose existingPois cover every POI the type requires, picks one by
        /// the same absolute-weight rule and builds there. With no such district, resultInstance is
        /// left unchanged; a failed build sets it to null.
        /// </summary>
        public IEnumerator NewIncidentByID(string id, CoroutineResponse<IncidentInstance> resultInstance)
        {
            var incidentType = incidentTypes.GetIncidentTypeByID(id);
            if (incidentType == null)
            {
                Debug.LogWarningFormat("No incident with type {0}", id);
                yield break;
            }
            var poiTypeRequired = incidentType.GetPOIRequired();
            var tmpDistricts = districtIncidentData.Elements.Where(e => !poiTypeRequired.Except(e.District.existingPois).Any());
            
            if ((tmpDistricts != null) && (tmpDistricts.Count() > 0))
            {
                var districtsSet = new WeightedSet<DistrictProbabilities>(tmpDistricts, d => Mathf.Abs(d.DistritctWeight));
                
                var district = districtsSet.RandomElement();

                if (district != null)
                {
                    // Passes the looked-up type so it is not resolved again.
                    yield return NewIncidentByIdInDistrict(id, district.District, true, resultInstance, incidentType);

                    if (resultInstance.responseObject == null || resultInstance.responseObject.Failed)
                    {
                        Debug.LogWarningFormat("Failed to create incident '{0}'", id);
                        resultInstance.responseObject = null;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the passed type when given, otherwise looks it up by id, then builds the instance
        /// with this generator's expressions, city data functions and location provider.
        /// breakOnFail is handed on to Build.
        /// </summary>
        public IEnumerator NewIncidentByIdInDistrict(string id, District district, bool breakOnFail, CoroutineResponse<IncidentInstance> resultInstance, IncidentType incidentType = null)
        {
            yield return null;
            IncidentType type = incidentType ?? incidentTypes.GetIncidentTypeByID(id);
            if (type == null)
            {
                Debug.LogWarningFormat("No incident with type {0}", id);
                yield break;
            }

            yield return null;

            yield return new IncidentInstance.Builder(type, exp)
            .SetDistrict(district)
            .SetCityArea(GameManager.instance.CityArea)
            .SetFuncLibrary(cityFunc)
            .SetLocationProvider(LocationProvider)
            .Build(resultInstance, breakOnFail);
        }

        /// <summary>
        /// Rebuilds every district's data from scratch, discarding changes made earlier by duty
        /// conditions and removals.
        /// </summary>
        public void UpdatePopularity()
        {
            districtIncidentData = new WeightedSet<DistrictProbabilities>(d => Mathf.Abs(d.DistritctWeight));
            // Total area of all districts, shared as the denominator in each district weight.
            var districtArea = districts.Select(d => d.DistrictIncidentArea).Sum();

            var incidentTypesList = incidentTypes.GetIncidentTypes().ToList();

            Dictionary<IncidentType, List<PoiType>> incidentPOIReqs = new Dictionary<IncidentType, List<PoiType>>();

            Debug.Log("UpdatePopularity incidentTypesList.Count=" + incidentTypesList.Count);

            foreach (var incidentType in incidentTypesList)
            {
                var poiReq = incidentType.GetPOIRequired();
                incidentPOIReqs.Add(incidentType, poiReq);
            }

            // Default popularity per type, taken from the type's own popularity field and used as
            // the base for all overrides.
            var defaultProbabilities = incidentTypesList.ToDictionary(x => x, x => new IncidentPopularities(x.popularity, x));

            // One copied table per country iso code; a duplicate iso code would make ToDictionary
            // throw.
            Dictionary<string, Dictionary<IncidentType, IncidentPopularities>> countryOverride = countryIncidents.ToDictionary(c => c.isoCode, c => makeOverride(c.incidents, defaultProbabilities));

            foreach (var district in districts)
            {
                var distProbabilities = defaultProbabilities;
                var ignores = new IncidentPopularityOverride[] { };

                // A null CountryIso is looked up as an empty string, because ContainsKey throws on
                // a null key.
                if (countryOverride.ContainsKey(district.CountryIso ?? string.Empty))
                {
                    distProbabilities = countryOverride[district.CountryIso];

                    try
                    {
                        // The country's own overrides are kept so that district-type multipliers
                        // skip those ids.
                        ignores = countryIncidents.Where(c => c.isoCode == district.CountryIso).Select(c => c.incidents).First();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("districtTypeIgnore error: " + e.Message);
                        ignores = new IncidentPopularityOverride[] { };
                    }
                }

                // Layers apply in the order country, district type, district. Each makeOverride
                // copies the previous result, so later layers act on the values of earlier ones.
                // Only multiplier entries above zero for this district type are applied.
                if (!string.IsNullOrEmpty(district.DistrictBounds.DistrictTypeID))
                {
                    distProbabilities = makeOverride(incidentsWithDistrictTypesMultiplier.Where(i => i.GetMultiplier(district.DistrictBounds.DistrictTypeID) > 0).ToArray(), district.DistrictBounds.DistrictTypeID, distProbabilities, ignores);
                }

                if (district.DistrictBounds.popularities != null)
                {
                    distProbabilities = makeOverride(district.DistrictBounds.popularities, distProbabilities);
                }

                var districtProb = new DistrictProbabilities(district, distProbabilities, (float)districtArea);

                // A type is dropped when any of its required POIs is missing from the district;
                // each removal recomputes the district's sums.
                foreach (var iKVP in incidentPOIReqs)
                {
                    if (iKVP.Value.Any(poi => !district.existingPois.Contains(poi)))
                        districtProb.RemoveIncident(iKVP.Key.id);
                }

                districtIncidentData.Add(districtProb);
            }
        }

        /// <summary>
        /// Copies every popularity object, then sets the base popularity for each override id that
        /// is found; ids with no matching type are ignored.
        /// </summary>
        private Dictionary<IncidentType, IncidentPopularities> makeOverride(IncidentPopularityOverride[] incidents, Dictionary<IncidentType, IncidentPopularities> defaultProbabilities)
        {
            var probabilities = defaultProbabilities.ToDictionary(x => x.Key, x => x.Value.Copy());

            foreach (var incidentDef in incidents)
            {
                var probablitiesKVP = probabilities.Where(kvp => kvp.Key.id == incidentDef.id).FirstOrNullable();

                if (probablitiesKVP.HasValue)
                {
                    probablitiesKVP.Value.Value.SetBasePopularity(incidentDef.popularity);
                }
            }

            return probabilities;
        }

        /// <summary>
        /// Copies every popularity object and multiplies the base popularity of each matching type
        /// by its multiplier for districtType. Ids in ignore are skipped, so a country override is
        /// not rescaled.
        /// </summary>
        private Dictionary<IncidentType, IncidentPopularities> makeOverride(IncidentWithDistrictTypesMultiplier[] incidents, string districtType, Dictionary<IncidentType, IncidentPopularities> defaultProbabilities, IncidentPopularityOverride[] ignore)
        {
            var probabilities = defaultProbabilities.ToDictionary(x => x.Key, x => x.Value.Copy());

            foreach (var incidentDef in incidents)
            {
                if (ignore.ContainsBy(i => i.id == incidentDef.incidentId))
                    continue;

                var probablitiesKVP = probabilities.Where(kvp => kvp.Key.id == incidentDef.incidentId).FirstOrNullable();
                
                if (probablitiesKVP.HasValue)
                {
                    probablitiesKVP.Value.Value.MultiplyBasePopularity(incidentDef.GetMultiplier(districtType));
                }
            }

            return probabilities;
        }
    }

    /// <summary>
    /// Wraps another generator to avoid handing out the same type twice in a row.
    /// </summary>
    internal class DistinctIncidentGenerator : IDistrictIncidentGenerator
    {
        private string lastId;
        private IDistrictIncidentGenerator baseGenerator;

        public DistinctIncidentGenerator(IDistrictIncidentGenerator baseGenerator)
        {
            this.baseGenerator = baseGenerator;
        }

        public string GetNewIncidentType(PerDistrictIncidentGenerator.DistrictProbabilities district)
        {
            string res = null;
            // Tries up to ten draws for an id that differs from the previous one; if all ten match
            // it, that id is returned anyway. The result, even null, becomes the new lastId.
            for (int i = 0; i < 10; i++)
            {
                res = baseGenerator.GetNewIncidentType(district);
                if (lastId != res)
                    break;
            }
            lastId = res;
            return res;
        }
    }

    /// <summary>
    /// Roulette-wheel choice of an incident id, where each id takes a share of the range
    /// proportional to its popularity.
    /// </summary>
    internal class WeightedIncidentGenerator : IDistrictIncidentGenerator
    {
        private System.Random rng;
        public WeightedIncidentGenerator(System.Random rng)
        {
            this.rng = rng;
        }

        public string GetNewIncidentType(PerDistrictIncidentGenerator.DistrictProbabilities district)
        {
            float sum = district.PopularitiesSum; 
            Dictionary<string, float> currProbab = district.IncidentTypes;

            var levelData = LevelDataHelper.GetLevelData();
            // The zombie pool is used only when the level has a positive infecteds ratio, the
            // zombie DLC flag is set and the pool has weight. It is then chosen with probability
            // infectedsRatio; for example, a ratio of 0.3 and a draw of 0.25 picks zombies.
            if (levelData.infectedsRatio > 0 && DLCInfo.ZOMBIE && district.ZombieSum > 0)
            {
                var rnd = rng.NextDouble();
                if (rnd < levelData.infectedsRatio)
                {
                    sum = district.ZombieSum;
                    currProbab = district.ZombieIncidents;
                }
            }

            if (sum < 0)
            {
                // A negative sum is raised to 1 so the draw range stays positive.
                sum = Mathf.Clamp(sum, 1, float.MaxValue);
                Debug.LogError("district.PopularitiesSum < 0 shoud not be PerDistrictIncidentGenerator");
            }

            // Example: pool {a: 2, b: 3}, sum 5, v = 3.4. a fails since 3.4 >= 2 and v becomes
            // 1.4, then b is returned since 1.4 < 3.
            var v = rng.NextDouble() * sum;

            foreach (var ip in currProbab.Keys)
            {
                var popularity = currProbab[ip];
                if (v < popularity)
                    return ip;
                v -= popularity;
            }

            // Reached when v passes every entry, as with an empty pool or a sum that no longer
            // matches the entries.
            return null;
        }
    }
}
