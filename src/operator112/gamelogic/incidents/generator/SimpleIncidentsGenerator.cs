/*
 * Picks incident types at random, weighted by each type's popularity, and builds incident
 * instances from them as coroutines that hand the result back through a CoroutineResponse. Init
 * stores the city data and incident types, creates the shared expression evaluator, rolls the
 * first generation delay and sums popularity. UpdatePopularity has to run again whenever the type
 * list or its popularity values change, or the weighted draw in GetNewIncidentType works against a
 * stale total. NewRandomIncident retries the draw, and NewIncidentByID builds one named type.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.generator
{
    public class SimpleIncidentsGenerator : IIncidentGenerator
    {
        /// <summary>
        /// Cached total of all type popularities, which scales the random draw; it is only
        /// refreshed by UpdatePopularity.
        /// </summary>
        private float popularitySum;

        private OperatorExpressions exp;
        private CityDataFuncLibrary cityFunc;
        private worldmaker.data.CityArea cityArea;
        private IncidentTypes incidentTypes;

        /// <summary>
        /// Seconds until the next generation; Init replaces the starting 5 with a value between the
        /// min and max below.
        /// </summary>
        internal float timeToNextGeneration = 5;
        internal float minTimeToNextGeneration = 3;
        internal float maxTimeToNextGeneration = 7;

        public void Init(CityDataFuncLibrary cityData, worldmaker.data.CityArea cityArea, IncidentTypes incidentTypes)
        {
            this.exp = new OperatorExpressions();
            this.cityFunc = cityData;
            this.cityArea = cityArea;
            this.incidentTypes = incidentTypes;
            this.timeToNextGeneration = UnityEngine.Random.Range(this.minTimeToNextGeneration, this.maxTimeToNextGeneration);

            this.UpdatePopularity();
        }

        public void UpdatePopularity()
        {
            this.popularitySum = 0;
            foreach (var item in incidentTypes.GetIncidentTypes())
            {
                popularitySum += item.popularity;
            }
        }

        public IncidentType GetNewIncidentType()
        {
            // Weighted pick: with popularities 2, 3 and 5 (sum 10) and rand 6.5, the first check
            // fails and rand drops to 4.5, the second fails and rand drops to 1.5, and 1.5 < 5
            // returns the third type.
            var rand = UnityEngine.Random.value * popularitySum;

            foreach (var item in incidentTypes.GetIncidentTypes())
            {
                if (rand < item.popularity)
                {
                    return item;
                }
                rand -= item.popularity;
            }
            // Reached when the list is empty, when the cached sum is larger than the current
            // total, or when Random.value is exactly 1 so that rand equals the sum.
            return null;
        }

        public IEnumerator NewRandomIncident(CoroutineResponse<IncidentInstance> resultInstance)
        {
            IncidentType type;
            // Retries until a type comes back; with an empty list or all-zero popularity it yields
            // nothing and leaves resultInstance untouched.
            do
            {
                type = this.GetNewIncidentType();
                if (type == null)
                {
                    this.UpdatePopularity();
                    if (this.popularitySum <= 0)
                    {
                        yield break;
                    }
                }
            } while (type == null);
            yield return new IncidentInstance.Builder(type, exp).SetFuncLibrary(cityFunc).Build(resultInstance);
        }

        public IEnumerator NewIncidentByID(string id, CoroutineResponse<IncidentInstance> resultInstance)
        {
            var incidentType = incidentTypes.GetIncidentTypeByID(id);
            if (incidentType != null)
            {
                yield return new IncidentInstance.Builder(incidentType, exp).SetFuncLibrary(cityFunc).Build(resultInstance);
            }
        }

        public void Deinit()
        {

        }

        /// <summary>
        /// True only if the type list knows this id; nothing is built.
        /// </summary>
        public bool CanSpawnIncident(string id)
        {
            if (incidentTypes.GetIncidentTypeByID(id) != null)
            {
                return true;
            }
            return false;
        }
    }
}
