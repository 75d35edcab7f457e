/*
 * Plain containers for scenario progress: each medal pairs a scenario id with a difficulty.
 */
using System.Collections.Generic;

namespace com.drarezo.operator112.gamelogic.scenarios.Scenarios
{
    public class ScenariosProgress
    {
        public List<ScenarioMedal> medals = new List<ScenarioMedal>();
    }

    public class ScenarioMedal
    {
        public string id;
        public LevelData.Dificulty difficulty;
    }
}
