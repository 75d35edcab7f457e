using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class DispatchersReinforcementsTests
    {
        // In a free game at the senior stage the player hires a dispatcher in management
        // (a district row's photo, then the shop's first dispatcher); in the duty he sends his
        // district's units to a theft that the player leaves alone, and they solve it.
        [Fact]
        public void HiredDispatcherSendsUnitsOfHisDistrict()
        {
            var log = DispatchOnsiteTests.Duty("hired-dispatcher", "SpawnIncident rep_theft\nwait 120\n",
                "wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nUnlockAllCareerStages\nclick freeGameBtn\npick searchInput Warsaw\nclick searchBtn\nwait 600\n" +
                "click CitySuggestionTag(Clone)\nwait 600\nclick SENIOR\nwait 5\npress districtsViewport\nwait 2\nclick startBtn\nclick NORMAL\n" +
                "wait 150\nclick startButton\nwait 2\nclick districtsPanelButton\nwait 1\nclick photoProxyButton\nwait 1\n" +
                "click TeamMemberShopGridLabel\nwait 1\nclick startDeploymentButton\nwait 2\n");

            var dispatcher = LevelDataHelper.GetLevelData().dispatchers.Single();
            Assert.Contains($"Dispatcher {dispatcher.appearance.FullName} assigned to {dispatcher.Districts.Single().DistrictName}", log);
            Assert.DoesNotContain("going to rep_theft", log);
            Assert.Contains("Solving scene s1 in rep_theft", log);
            Assert.Equal(1, LevelDataHelper.GetLevelData().activeStatistics.incidentsStats.Single(s => s.incidentTypeId == "rep_theft").resolved);
            Assert.Contains(GameManager.instance.unitList, u => u.ControlledByDispatcher);
        }

        // The reinforcements tab is locked in a first campaign duty (its list can't be
        // opened); once progress unlocks it, the player opens it, picks a reinforcement and clicks
        // the incident: the squad is bought and drives there.
        [Fact]
        public void ReinforcementIsCalledOnceUnlocked()
        {
            var log = DispatchOnsiteTests.Duty("reinforcement",
                "SpawnIncident rep_theft\nwait 3\nclick reinforcementsButton\nclick ReinforcementsLabel\nUnlock Reinforcements\n" +
                "click reinforcementsButton\nwait 1\nclick ReinforcementsLabel\npoint rep_theft/IncidentScene\nwait 60\n");

            Assert.Contains("Nothing to click named ReinforcementsLabel", log);
            Assert.Contains("Select scene for reinforcements", log);
            Assert.Contains("Bought predefined squad rs_police", log);
            Assert.Contains("Solving scene s1 in rep_theft", log);
            Assert.DoesNotContain("going to rep_theft", log);
        }
    }
}
