/*
 * Reads two story modules from inline XML with StoryModuleListData.FromText and checks the parsed
 * attributes. It then activates one module through LevelDataHelper. The static levelDataProvider
 * is pointed at a local LevelData for the activation and set back in finally. This is why the
 * class belongs to the shared "Host" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.storyModules;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class StoryModuleTests
    {
        /// <summary>
        /// The entity &amp;gt; makes ActiveIf read "DutyNumber() &gt; 2". dutyDays "0,2" is a list
        /// of days, and sm_other carries only an id.
        /// </summary>
        private const string Xml = @"<data>
  <storyModule id=""sm_intro"" priority=""MAIN"" terminal=""true"">
    <freegameSpecification tier=""PRIMARY"" ActiveIf=""DutyNumber() &gt; 2"" />
    <objective id=""obj_intro"" isHidden=""true"" dutiesToComplete=""2"" goalDefinition=""3"" progressCheckFunction=""1"" />
    <call id=""c_intro"" dutyDays=""0,2"" timeToStart=""30"" />
    <scriptedEvent expr=""UnlockFeature('Dog')"" mode=""MANAGEMENT"" dutyDays=""*"" />
  </storyModule>
  <storyModule id=""sm_other"" />
</data>";

        // The XML is read the way the start states read it; LevelDataHelper then activates one module
        // by id, which starts its objectives on the current duty and leaves the other module alone.
        [Fact]
        public void ReadsModulesAndActivatesOneById()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "story-tests"));
            StoryModuleListData list = StoryModuleListData.FromText(Xml);
            StoryModule intro = list.storyModules[0];
            Assert.Equal(2, list.storyModules.Length);
            Assert.Equal(Priority.MAIN, intro.priority);
            Assert.True(intro.terminal);
            Assert.Equal(FreegameTier.PRIMARY, intro.freegameSpecification.tier);
            Assert.True(intro.calls[0].DutyDays.Contains(2));
            Assert.Equal(ScriptedEventMode.MANAGEMENT, intro.scriptedEvents[0].mode);

            // Duty 4 makes ActiveIf true (4 > 2), and activatedOnDuty becomes 4.
            var levelData = new LevelData { dutyNumber = 4, storyModulesList = new List<StoryModule>(list.storyModules) };
            Func<LevelData> previous = LevelDataHelper.levelDataProvider;
            LevelDataHelper.levelDataProvider = () => levelData;
            try
            {
                Assert.True(intro.ExecuteActiveIf());
                Assert.True(LevelDataHelper.ActivateStoryModule("sm_intro"));
                // An unknown id returns false.
                Assert.False(LevelDataHelper.ActivateStoryModule("sm_missing"));

                Assert.Equal(CompletionState.IN_PROGRESS, intro.CompletionState);
                Assert.Equal(4, intro.activatedOnDuty);
                Assert.Equal(ObjectiveCompletionState.IN_PROGRESS, intro.objectives[0].CompletionState);
                // goalDefinition "3" becomes the objective's targetValue of 3.
                Assert.Equal(3f, intro.objectives[0].targetValue);
                Assert.Contains(intro.objectives[0], levelData.allObjectives);
                // The module that was not activated keeps the state UNKNOWN.
                Assert.Equal(CompletionState.UNKNOWN, list.storyModules[1].CompletionState);
            }
            finally
            {
                LevelDataHelper.levelDataProvider = previous;
            }
        }
    }
}
