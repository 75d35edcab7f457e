using UnityEngine;
namespace com.drarezo.operator112.gamelogic.incidents {
    /// <summary>
    /// Class for describing popularities of certain Incidents
    /// </summary>
    public class IncidentPopularities {
        private IncidentType incidentType;
        /// <summary>
        /// Ctor for IncidentsPopularities
        /// </summary>
        public IncidentPopularities(float basePopularity, IncidentType incidentType) {
            this.incidentType = incidentType;
            BasePopularity = basePopularity;
            SetRecalculatedPopularity(BasePopularity);
        }
        private IncidentPopularities() { }
        /// <summary>
        /// Sets the new popularity for this concrete Incident type.
        /// It considers stages and bindings of the level which are defined in LevelDataHelper library.
        /// </summary>
        /// <param name="popularity"></param>
        public void SetRecalculatedPopularity(float popularity) {
            // The type counts only if its stage is nonzero and already reached, and its lastDuty
            // is at most the zombie stage. Stage 0 always gives 0.
            if (incidentType.stage != 0 && incidentType.stage <= LevelDataHelper.GetStage() && incidentType.lastDuty <= LevelDataHelper.GetZombieStage()) 
				if (!LevelDataHelper.GetLevelData().disableNormalIncidents || !incidentType.type.Contains("nozombie"))
                { 
					// A negative input becomes 0. For example, -2 gives 0 and 3.5 stays 3.5.
					RecalculatedPopularity = Mathf.Max(0, popularity); 
					return; 
				}

			// Every case that does not pass both checks above lands here.
			RecalculatedPopularity = 0;
        }
        /// <summary>
        /// Sets Base popularity of this incident type (Can be also read as a relative popularity indication).
        /// </summary>
        /// <param name="popularity">Popularity of this incident type.</param>
        public void SetBasePopularity(float popularity) {
            BasePopularity = Mathf.Max(0, popularity);
            SetRecalculatedPopularity(BasePopularity);
        }
        /// <summary>
        /// Multiplies BasePopularity of incident with certain value, sets minimal value to 0.
        /// </summary>
        public void MultiplyBasePopularity(float multiplier) {
            // Multiplying by a negative value gives 0, and after that any further multiplier
            // leaves it at 0. For example, 4 × 0.5 gives 2.
            BasePopularity = Mathf.Max(0, BasePopularity * multiplier);
            SetRecalculatedPopularity(BasePopularity);
        }
        /// <summary>
        /// Gets the recalculated popularity of this incident type by recalculating it to the current level.
        /// </summary>
        public float RecalculatedPopularity { get; private set; }
        /// <summary>
        /// Gets the base popularity, or popularity that is directly set by setter alone.
        /// </summary>
        public float BasePopularity { get; private set; }
        /// <summary>
        /// The copy keeps the recalculated value as it was, without re-checking the current stage.
        /// </summary>
        public IncidentPopularities Copy() {
            IncidentPopularities popularities = new IncidentPopularities();
            popularities.BasePopularity = BasePopularity;
            popularities.RecalculatedPopularity = RecalculatedPopularity;
            popularities.incidentType = incidentType;
            return popularities;
        }
    }
}
