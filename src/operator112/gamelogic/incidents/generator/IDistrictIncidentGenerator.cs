/*
 * Returns an incident type string chosen from a district's probability data.
 */
namespace com.drarezo.operator112.gamelogic.incidents.generator {
    public interface IDistrictIncidentGenerator {
        string GetNewIncidentType(PerDistrictIncidentGenerator.DistrictProbabilities district);    
    }
}
