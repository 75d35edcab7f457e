/*
 * Lists incident categories with totals for one district, or for all districts when the id is
 * null, and rebuilds whenever LevelDataHelper raises IncidentStatsListUpdate. Stats from the
 * global statistics are grouped by category and merged per type. They are then combined with the
 * incident generator's district probabilities to give category popularity and a popularity
 * percentage for each type. Categories come from config in Awake, with "infected" removed when the
 * ZOMBIE DLC flag is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.util;
using LocalizationEditor;
using TMPro;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class IncidentsPanel : ListView<IncidentsTypeCategory, IncidentsTypeCategoryLabel>
    {
        private string[] categories;
        private void Awake()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed panel no longer receives
            // updates.
            LevelDataHelper.IncidentStatsListUpdate += UpdateIncidentStatsList;
            categories = Singleton<Config>.instance.devConfig.incidents.categories;
            if (!com.drarezo.utilities.dlc.DLCInfo.ZOMBIE)
            {
                List<string> new_cat_list = categories.ToList();
                new_cat_list.Remove("infected");
                categories = new_cat_list.ToArray();
            }
        }
        private void OnDestroy()
        {
            LevelDataHelper.IncidentStatsListUpdate -= UpdateIncidentStatsList;
        }
        private void UpdateIncidentStatsList(Int64? districtId)
        {
            Dictionary<string, List<IncidentStats> > incidentsByCategory = GetIncidentsListByCategory(districtId, categories);
            List<IncidentsTypeCategory> list = new List<IncidentsTypeCategory>();
            PerDistrictIncidentGenerator generato = MonoBehaviourSingleton<GameManager>.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
            // With the WATER DLC flag on, negative district ids read probabilities from the water
            // incident generator instead of the regular one.
            if (com.drarezo.utilities.dlc.DLCInfo.WATER)
            {
                if (districtId != null && districtId < 0L)
                {
                    generato = MonoBehaviourSingleton<GameManager>.instance.WaterIncidentsGenerator;
                }
            }
            List<PerDistrictIncidentGenerator.DistrictProbabilities> probabilitiesList = new List<PerDistrictIncidentGenerator.DistrictProbabilities>();;

            if (districtId != null)
            {
                // One district: only that district's probability entry is used.
                probabilitiesList.Add(generato.districtIncidentData.Elements.Find(x => x.District.DistrictBounds.id == districtId && districtId != null));
            }
            else
            {
                // All districts: the generator's own list is used directly, without copying it.
                probabilitiesList = generato.districtIncidentData.Elements;
            }
            
            foreach (var incCategory in incidentsByCategory)
            {
                int occurrences = 0;
                int resolved = 0;
                float popularity = 0.0f;
                // Every known incident type is checked against every category, so types outside
                // the category add nothing to occurrences but can still add to tmp.
                foreach (var inc in MonoBehaviourSingleton<GameManager>.instance.IncidentTypes.incidentTypes)
                {
                    string incID = inc.Key;

                    // tmp is this type's probability summed over all selected districts;
                    // popularity collects the same values only when the type lists the current
                    // category.
                    var tmp = 0.0f;
                    foreach (var dist in probabilitiesList)
                    {
                        if (dist.IncidentTypes != null)
                        {
                            foreach (var it in dist.IncidentTypes)
                            {
                                // An incident type that belongs to several categories adds its
                                // probability to each of them. tmp sums the value over every
                                // district that lists the type.
                                if (incID == it.Key)
                                {
                                    tmp += it.Value;
                                    foreach (var type in inc.Value.type)
                                    {
                                        if (type == incCategory.Key)
                                        {
                                            popularity += it.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    for (int i = 0; i < incCategory.Value.Count; i++)
                    {
                        if (incCategory.Value[i].incidentTypeId == incID)
                        {
                            occurrences += incCategory.Value[i].occurrences;
                            resolved += incCategory.Value[i].resolved;
                            // Type popularity is floor(tmp / total PopularitiesSum * 100); for
                            // example, tmp 3 out of 40 gives floor(7.5) = 7.
                            incCategory.Value[i].SetPopularity((float)Math.Floor((double)((tmp / probabilitiesList.Sum(s => s.PopularitiesSum)) * 100.0f)));
                        }
                    }

                }

                String text = LEManager.Get(String.Format("text.descriptions.{0}", incCategory.Key));

                // Category popularity uses the same formula on the category total, so 12 out of 40
                // gives 30; a zero total gives 0.
                list.Add(new IncidentsTypeCategory(text, occurrences, resolved, incCategory.Value, probabilitiesList.Sum(s => s.PopularitiesSum) != 0 ? (float)Math.Floor((double)((popularity / probabilitiesList.Sum(s => s.PopularitiesSum)) * 100.0f)) : 0.0f));
            }
            
            UpdateList(list);
        }

        /// <summary>
        /// Every category gets an entry, even if it is empty. Entries with the same type id are
        /// merged into a new IncidentStats by summing occurrences and resolved counts, so the
        /// global stats objects are not changed; with a district id, other districts are skipped.
        /// </summary>
        private Dictionary<string, List<IncidentStats>> GetIncidentsListByCategory(Int64? districtId, string[] categories)
        {
            Dictionary<string, List<IncidentStats>> incidentsByCategory = new Dictionary<string, List<IncidentStats>>();
            Statistics stats = LevelDataHelper.GetGlobalStats();

            for (int catId = 0; catId < categories.Length; catId++)
            {
                incidentsByCategory.Add(categories[catId], new List<IncidentStats>());
                for (int incID = 0; incID < stats.incidentsStats.Count; incID++)
                {
                    var incident = stats.incidentsStats[incID];
                    foreach (var cat in incident.incidentTypeCategories)
                    {
                        if (cat == categories[catId])
                        {
                            if (districtId != null)
                            {
                                if (incident.districtId != districtId && districtId != null)
                                    continue;
                            }
                            var list = incidentsByCategory[cat];
                            var stat = list.Find(x => x.incidentTypeId == incident.incidentTypeId);
                            if (stat != null)
                            {
                                if (incident.incidentTypeId == stat.incidentTypeId)
                                {
                                    stat.occurrences += incident.occurrences;
                                    stat.resolved += incident.resolved;
                                }
                            }
                            else
                            {
                                var newStat = new IncidentStats(incident.incidentTypeId, incident.incidentTypeCategories, incident.districtId, incident.incidentId);
                                newStat.AddOccurrences(incident.occurrences);
                                newStat.AddResolved(incident.resolved);
                                list.Add(newStat);
                            }
                        }
                    }
                }
            }
            return incidentsByCategory;
        }

        /// <summary>
        /// Collects each category named by any incident type once, in the order first seen.
        /// </summary>
        private List<string> GetIncidentsCategories()
        {
            List<string> list = new List<string>();

            foreach (var incidentType in GameManager.instance.IncidentTypes.incidentTypes)
            {
                foreach (var category in incidentType.Value.type)
                {
                    if (!list.Exists(x => x == category))
                    {
                        list.Add(category);
                    }
                }
            }
            return list;
        }
        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
