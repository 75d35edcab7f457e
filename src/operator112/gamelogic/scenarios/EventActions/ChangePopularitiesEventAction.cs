/*
 * Temporarily changes the base popularities of incident types in the given districts whose tags
 * share any of the given tags. This happens only when the incident generator works per district.
 * For each district, Execute applies ModifierFunction with each matching tag's value times
 * modifierAmount, recalculates, and records the change in pendingRestores. If restoring is
 * enabled, a coroutine per district undoes the change after durationTime by applying the negated
 * amount, and EndEventAction undoes whatever is still pending at once. Both paths remove the entry
 * from pendingRestores, so each district's change is undone at most once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class ChangePopularitiesEventAction : IEventAction, ICallSource
    {
        private List<string> tags;
        private IIncidentGenerator incidentGenerator;
        /// <summary>
        /// Combines a current base popularity with a scaled tag value; when restoring it receives
        /// the tag value times the negated amount.
        /// </summary>
        private ModifierFunction ModifierFunction;
        private List<District> districts;
        private readonly float durationTime;
        private readonly float modifierAmount;

        /// <summary>
        /// Hold the last district handled by Execute. EndEventAction checks
        /// incidentPopularitiesToChange only for null, which tells whether Execute reached any
        /// district.
        /// </summary>
        private PerDistrictIncidentGenerator.DistrictProbabilities districtProbabilities;
        private IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>> incidentPopularitiesToChange;
        private readonly bool setNormalPopularityAfterEnd;
        private bool popularitySetBack;
        /// <summary>
        /// Pairs of matching popularities and district probabilities whose change has not yet been
        /// undone.
        /// </summary>
        private readonly List<KeyValuePair<IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>>, PerDistrictIncidentGenerator.DistrictProbabilities>> pendingRestores =
            new List<KeyValuePair<IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>>, PerDistrictIncidentGenerator.DistrictProbabilities>>();

        public ChangePopularitiesEventAction(List<string> tags, ModifierFunction func, float modifierAmount,
            List<District> districts, float durationTime, bool setNormalPopularityAfterEnd = true,
            object delayBeforeExecution = null)
        {
            // The generator is read once here, so Execute uses the one present at construction.
            incidentGenerator = GameManager.instance.IncidentsGenerator;
            this.tags = tags;
            DelayBeforeExecution = delayBeforeExecution;
            ModifierFunction = func;
            this.districts = districts;
            this.durationTime = durationTime;
            this.setNormalPopularityAfterEnd = setNormalPopularityAfterEnd;
            this.modifierAmount = modifierAmount;
        }

        public ChangePopularitiesEventAction(List<string> tags, ModifierFunction func, float modifierAmount,
            District district,
            float durationTime, bool setNormalPopularityAfterEnd = true,
            object delayBeforeExecution = null)
        {
            incidentGenerator = GameManager.instance.IncidentsGenerator;
            this.tags = tags;
            DelayBeforeExecution = delayBeforeExecution;
            ModifierFunction = func;
            this.districts = new List<District> {district};
            this.durationTime = durationTime;
            this.setNormalPopularityAfterEnd = setNormalPopularityAfterEnd;
            this.modifierAmount = modifierAmount;
        }

        public Coroutine ActionCoroutine { get; set; }
        public object DelayBeforeExecution { get; set; }
        /// <summary>
        /// Callers don't wait for this action; the restoring runs in coroutines.
        /// </summary>
        public bool WaitForFinish => false;

        public void Execute()
        {
            if (incidentGenerator is PerDistrictIncidentGenerator perDistrictGenerator)
            {
                foreach (var district in districts)
                {
                    // Each district needs an entry in the generator's district data.
                    districtProbabilities = perDistrictGenerator.districtIncidentData.Elements
                        .FirstOrDefault(d => d.District == district);
                    // A type matches when removing its value-less tags from the given tags
                    // shortens the list, so they share at least one tag. With tags [fire, theft]
                    // and a type whose stripped tags include fire, Except leaves [theft], and 1 <
                    // 2 makes it match. The query is lazy and is evaluated again each time it is
                    // enumerated, including when restoring.
                    incidentPopularitiesToChange =
                        districtProbabilities.Probabilities.Where(dp =>
                            tags.Except(ConvertToTagsWithoutValue(dp.Key.tag)).Count() < tags.Count);
                    ChangePopularity(modifierAmount, incidentPopularitiesToChange, districtProbabilities);
                    pendingRestores.Add(new KeyValuePair<IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>>, PerDistrictIncidentGenerator.DistrictProbabilities>(
                        incidentPopularitiesToChange, districtProbabilities));
                    if (setNormalPopularityAfterEnd)
                    {
                        // ActionCoroutine keeps only the last district's coroutine.
                        ActionCoroutine =
                            MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(
                                SetNormalPopularity(incidentPopularitiesToChange, districtProbabilities));
                    }
                }
            }
        }

        public void UnhookStaticEvent()
        {
        }

        private IEnumerator SetNormalPopularity(
            IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>> popularitiesToRestore,
            PerDistrictIncidentGenerator.DistrictProbabilities probabilitiesToRestore)
        {
            // The wait is measured in gameplay time.
            yield return Utils.WaitByGameplayTime(durationTime);
            // Skipped when EndEventAction already undid this district's change.
            if (!pendingRestores.Remove(new KeyValuePair<IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>>, PerDistrictIncidentGenerator.DistrictProbabilities>(
                    popularitiesToRestore, probabilitiesToRestore)))
            {
                yield break;
            }

            // Set once every district is restored so EndEventAction does not undo a change a second time.
            popularitySetBack = pendingRestores.Count == 0;
            ChangePopularity(-modifierAmount, popularitiesToRestore, probabilitiesToRestore);
        }

        public void EndEventAction()
        {
            // There is nothing to undo when Execute reached no district or every change was
            // already restored.
            if (incidentPopularitiesToChange == null || popularitySetBack)
            {
                return;
            }

            // Every district whose change was not yet undone is restored here.
            foreach (var pending in pendingRestores)
            {
                ChangePopularity(-modifierAmount, pending.Key, pending.Value);
            }

            pendingRestores.Clear();
            popularitySetBack = true;
        }

        private void ChangePopularity(
            float modifier,
            IEnumerable<KeyValuePair<IncidentType, IncidentPopularities>>
                incidentPopularitiesToChange,
            PerDistrictIncidentGenerator.DistrictProbabilities districtProbabilities)
        {
            foreach (var ipToChange in incidentPopularitiesToChange)
            {
                // For each given tag, the first of the type's tags that contains it supplies a
                // value. That value, times modifier, is passed with the current base popularity to
                // ModifierFunction. Several matching tags apply in turn, each on the previous
                // result; for example, a tag value of 2 with modifier 0.5 passes 1.
                var tagValue = 0f;

                foreach (var tag in tags)
                {
                    var fullTag = ipToChange.Key.tag.Find(t => t.Contains(tag));
                    if (!string.IsNullOrEmpty(fullTag))
                    {
                        tagValue = ParsedIncidentTags.GetValueOutOfTag(fullTag);
                        tagValue *= modifier;
                        ipToChange.Value.SetBasePopularity(ModifierFunction(ipToChange.Value.BasePopularity, tagValue));
                    }
                }
            }

            // The probabilities are recalculated once per district, after all changes.
            districtProbabilities.Recalculate();
        }

        private List<string> ConvertToTagsWithoutValue(List<string> listOfTags)
        {
            // Works on a copy so the type's own tag list is left unchanged; each entry is replaced
            // by its value-less form.
            var tagsWithoutValue = new List<string>(listOfTags);
            for (int i = 0; i < listOfTags.Count; i++)
            {
                tagsWithoutValue[i] = ParsedIncidentTags.GetTagWithoutValue(listOfTags[i]);
            }

            return tagsWithoutValue;
        }

        /// <summary>
        /// This action produces no calls.
        /// </summary>
        public int GetCallCount()
        {
            return 0;
        }
    }
}
