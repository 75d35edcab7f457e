using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class ConsoleAndExpressionTests
    {
        // A property string of the kind the incident templates build is tokenized by the lexer and
        // run by the game's parser: assignments, a random range, a weighted variant and a call into
        // the mail function library; a character the language does not know is an error.
        [Fact]
        public void PropertyStringSetsValuesAndCallsTheLibrary()
        {
            var exp = new OperatorExpressions();
            var props = new Dictionary<string, object> { { "isActive", 0f }, { "hp", 0f }, { "prison", 0f }, { "weapon", "" } };
            var scopes = new object[] { props, new MailFuncLibrary() };

            exp.Run(scopes, "isActive=1;hp = [0.5, 0.9];prison = 1;weapon = [0.7:e_fist | 0.3:e_pistol];", true);

            Assert.Equal(1f, props["isActive"]);
            Assert.InRange((float)props["hp"], 0.5f, 0.9f);
            Assert.Contains((string)props["weapon"], new[] { "e_fist", "e_pistol" });
            Assert.Equal("<Jan Kowalski> jkowalski@alarm.gov", exp.Run(scopes, "MailAddressFull('Jan Kowalski')", true));
            Assert.Equal(4f, exp.Run(scopes, "5 - 2 - 1", true));
            Assert.Throws<Exception>(() => exp.Run(scopes, "hp = 1 # 2", true));
        }

        // The game registers CommandManager's handlers as a player's build does (only the unlocked
        // ones); typing "enablecheats" runs that command, which registers the locked ones and removes itself.
        [Fact]
        public void EnableCheatsTypedAtTheConsoleUnlocksTheLockedCommands()
        {
            var cm = NewCommandManager();
            var config = Config.instance.devConfig;
            bool devCommands = config.devCommands;
            try
            {
                config.devCommands = false;
                PublicCommandHandler.RegisterInitialHandlers(cm);
                Assert.True(CommandHandlers.IsRegistered("EnableCheats"));
                Assert.False(CommandHandlers.IsRegistered("GiveMeTheMoney"));
                Assert.False(CommandHandlers.TryExecute("SetSkipTime 2", out _));

                Assert.True(CommandHandlers.TryExecute("enablecheats", out _));
                Assert.True(CommandHandlers.IsRegistered("GiveMeTheMoney"));
                Assert.False(CommandHandlers.IsRegistered("EnableCheats"));
            }
            finally
            {
                config.devCommands = devCommands;
                CommandHandlers.UnregisterCommandHandlers(cm);
            }
        }

        // With developer commands on, every handler is registered; a typed line converts its
        // argument to the parameter's type, an omitted optional one takes its default, and a
        // wrong argument is refused without running the command.
        [Fact]
        public void DevCommandRunsWithConvertedAndDefaultArguments()
        {
            var cm = NewCommandManager();
            var config = Config.instance.devConfig;
            bool devCommands = config.devCommands;
            try
            {
                config.devCommands = true;
                PublicCommandHandler.RegisterInitialHandlers(cm);

                Assert.True(CommandHandlers.TryExecute("SetSkipTime 2.5", out _));
                Assert.Equal(2.5f, config.incidents.skipSpeed);
                Assert.True(CommandHandlers.TryExecute("setskiptime", out _));
                Assert.Equal(4f, config.incidents.skipSpeed);
                Assert.False(CommandHandlers.TryExecute("SetSkipTime fast", out string why));
                Assert.Contains("skipSpeed", why);
                Assert.Equal(4f, config.incidents.skipSpeed);
                Assert.False(CommandHandlers.TryExecute("NoSuchCommand 1", out _));
            }
            finally
            {
                config.devCommands = devCommands;
                CommandHandlers.UnregisterCommandHandlers(cm);
            }
        }

        // On an inactive object Awake waits, so only the registration under test runs.
        static CommandManager NewCommandManager()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH",
                System.IO.Path.Combine(System.IO.Path.GetTempPath(), "console-tests"));
            Host.Reset();
            var go = new GameObject("commands");
            go.SetActive(false);
            return go.AddComponent<CommandManager>();
        }
    }
}
