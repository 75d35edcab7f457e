using System;
using System.IO;
using com.drarezo.operator112;
using com.drarezo.operator112.managers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class GameplayTests
    {
        // A campaign district started from the menu: the map comes from the web-service stand-in
        // (data and picture tiles), the tips loader's Start button waits for it and then enters
        // management, which autosaves.
        [Fact]
        public void CampaignDistrictIsGeneratedAndManagementStarts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gameplay-tests-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            try
            {
                Host.Reset();
                Program.Run(new StringReader(
                    "wait 1\nkey Space\nwait 3\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 60\nclick startButton\nwait 2\n"), false);
            }
            finally
            {
                WebService.Server.Stop();
            }

            var city = GameManager.instance.cityGameObject;
            Assert.True(city.roadGraph.routes.Length >= 300);
            Assert.True(city.grid.GridComplete);
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
            Assert.True(File.Exists(Path.Combine(dir, "Saves", "Save_campaign_autosave_Warsaw.json")));
        }
    }
}
