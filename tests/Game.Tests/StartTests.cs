using System;
using System.IO;
using com.drarezo.operator112;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class StartTests
    {
        // The start as a player gives it input: the splash goes to the menu on a key, a console
        // command changes the language, the end of input quits and the next start logs a clean exit.
        [Fact]
        public void BootsToTheMainMenuAndQuitsCleanly()
        {
            string dir = Path.Combine(Path.GetTempPath(), "start-tests");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);

            Host.Reset();
            Program.Run(new StringReader("wait 1\nkey Space\nwait 3\nChangeLangTo pl-PL\n"), false);

            Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
            Assert.IsType<MainMenuState>(GameStateManager.instance.CurrentState);
            Assert.Equal("pl-PL", LEManager.CurrentLocSet);
            Assert.True(Config.instance.playerConfig.wasCleanExit);
            Assert.Contains("\"wasCleanExit\": true", File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json")));

            Host.Reset();
            Program.Run(new StringReader("wait 1\nkey Space\nwait 3\n"), false);
            Assert.Contains("event: LastExit/Exit/clean/1", GoogleAnalyticsV4.getInstance().recorded);
        }
    }
}
