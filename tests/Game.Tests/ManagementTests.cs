using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The management screens, the start mail and the duty's start, from the menu as a player gives
    // them, with the web-service stand-in answering the map.
    [Collection("Host")]
    public class ManagementTests : IClassFixture<ManagementTests.Campaign>
    {
        const string ToManagement = "wait 60\nclick startButton\nwait 2\n";

        static string Run(string name, string lines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "management-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            try
            {
                Host.Reset();
                Config.instance.Reload();
                Program.Run(new PlayerLines("wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\n" + lines), false);
            }
            finally
            {
                WebService.Server.Stop();
            }
            return dir;
        }

        // Input lines as a player gives them: "pause <seconds>" is the player waiting in real time
        // (for the web service's answers) before the next line.
        class PlayerLines : StringReader
        {
            public PlayerLines(string lines) : base(lines) { }

            public override string ReadLine()
            {
                string line = base.ReadLine();
                for (; line != null && line.StartsWith("pause "); line = base.ReadLine())
                    System.Threading.Thread.Sleep(int.Parse(line.Substring(6)) * 1000);
                return line;
            }
        }

        // A free game at the senior stage: a new squad, the police tab of the vehicle shop, the
        // first car bought; its price is paid and the squad has it. Then predefined squads are bought
        // (buyButton, the first one shown) until no member is left to crew one: a squad that can't be
        // crewed shows unavailable and is never bought, a crewable one still is.
        [Fact]
        public void VehicleAndPredefinedSquadsAreBought()
        {
            string dir = Run("shop", "UnlockAllCareerStages\nclick freeGameBtn\npick searchInput Warsaw\nclick searchBtn\npause 20\n" +
                "click CitySuggestionTag(Clone)\npause 15\nclick SENIOR\nwait 5\npress districtsViewport\nwait 2\nclick startBtn\nclick NORMAL\n" +
                ToManagement + "click newSquadButton\nclick policeShopButton\nclick VehicleShopGridLabel\nwait 1\nclick predefinedSquadsButton\nwait 1\n" +
                string.Concat(Enumerable.Repeat("click buyButton\nwait 1\n", 10)));

            // The shop's car is the only squad without a crew; the predefined squads bought after it
            // (new squads go first) have theirs, and the hireable police, medics and firemen (eight
            // squads at most) ran out before the last click.
            LevelData level = LevelDataHelper.GetLevelData();
            var car = level.squads.Single(s => s.vehicle != null && s.members.Count == 0);
            Assert.True(car.vehicle.ofTypeId == "ve_polcar" && car.vehicle.boughtOnDutyNumber == 0);
            var predefined = level.squads.Take(level.squads.IndexOf(car)).Where(s => s.vehicle != null).ToList();
            foreach (var (vehicle, member) in new[] { ("ve_polcar", typeof(Policeman)), ("ve_medvan", typeof(Medic)), ("ve_techtruck", typeof(Fireman)) })
            {
                Assert.Contains(predefined, s => s.vehicle.ofTypeId == vehicle);
                Assert.True(LevelDataHelper.BuyableMembers.Count(m => m.GetType() == member) < 2);
            }
            // The money that entering management saved, less the car's price and what each
            // predefined squad's vehicle, members and gear cost.
            string save = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Saves"), "Save_free_game_autosave_*_NORMAL.json").Single());
            int spent = 8000 + predefined.Sum(s => GameContent.instance.GetVehicleTypeById(s.vehicle.ofTypeId).Price +
                s.members.Sum(m => m.GetPriceWithoutGear() + m.equippedGear.GearType.Price));
            Assert.Equal(int.Parse(System.Text.RegularExpressions.Regex.Match(save, "\"money\": (\\d+)").Groups[1].Value) - spent, level.Money);
        }

        // A campaign's start: the welcome mail opened and answered, then the duty started.
        public class Campaign
        {
            public readonly MailInstance StartMail;
            public readonly List<string> Queued;
            public readonly GameState State;
            public readonly GameMode Mode;
            public readonly float DutyTime;

            public Campaign()
            {
                Run("campaign", "click campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\n" + ToManagement +
                    "click mailPanelButton\nwait 1\nclick MailHeadlineLabel\nwait 1\nclick mailOption1\nwait 1\nclick startDeploymentButton\nwait 30\n");
                StartMail = LevelDataHelper.GetLevelData().mails.Single(m => m.id == "mail_start");
                var mailBox = typeof(LevelDataHelper).GetField("mailBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Queued = ((List<MailToSend>)typeof(MailBox).GetField("mailsToSend", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mailBox)).Select(m => m.mail.id).ToList();
                State = GameStateManager.instance.CurrentState;
                Mode = GameManager.instance.GameMode;
                DutyTime = TimeController.TimeSinceDutyStart;
            }
        }

        readonly Campaign campaign;

        public ManagementTests(Campaign campaign)
        {
            this.campaign = campaign;
        }

        // The start mail is in the inbox, opened, and its option queued the boss's reply.
        [Fact]
        public void StartMailOptionRuns()
        {
            Assert.True(campaign.StartMail.seen);
            Assert.Equal(1, campaign.StartMail.usedOption);
            Assert.Contains("mail_start_reply", campaign.Queued);
        }

        // The start-duty button enters the duty, and its clock runs.
        [Fact]
        public void DutyStarts()
        {
            Assert.IsType<DutyState>(campaign.State);
            Assert.Equal(GameMode.DUTY, campaign.Mode);
            Assert.True(campaign.DutyTime > 10f);
        }
    }
}
