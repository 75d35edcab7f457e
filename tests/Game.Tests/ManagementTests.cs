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
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.UI.mails;
using com.drarezo.operator112.util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The management screens, the start mail and the duty's start, from the menu as a player gives
    // them, with the web-service stand-in answering the map.
    [Collection("Host")]
    public class ManagementTests : IClassFixture<ManagementTests.Campaign>
    {
        const string ToManagement = "wait 60\nclick startButton\nwait 2\n";

        static string dir;

        // The game's log lines of the run; at the line "look" (an unknown command to the game) the
        // test looks at the screen.
        static List<string> Run(string name, string lines, Action look = null)
        {
            dir = Path.Combine(Path.GetTempPath(), "management-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            var log = new List<string>();
            Application.LogCallback keep = (line, stack, type) =>
            {
                log.Add(line);
                if (line.StartsWith("Unknown command: look "))
                    look();
            };
            try
            {
                Application.logMessageReceived += keep;
                Host.Reset();
                Config.instance.Reload();
                Program.Run(new PlayerLines("wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\n" + lines), false);
            }
            finally
            {
                Application.logMessageReceived -= keep;
                WebService.Server.Stop();
            }
            return log;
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

        // Each mail row shown: the mail's id and the texts of its answer buttons.
        static List<string> Answers()
        {
            return Resources.FindObjectsOfTypeAll<MailLabel>().Where(l => l.gameObject.activeInHierarchy && l.GetMail() != null)
                .Select(l => l.GetMail().id + ":" + string.Join("|", l.answersPanelRectTransform.GetComponentsInChildren<Button>(true)
                    .Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>(true).text))).ToList();
        }

        // A free game at the senior stage: a new squad, the police tab of the vehicle shop, the
        // first car bought; its price is paid and the squad has it. Then predefined squads are bought
        // (buyButton, the first one shown) until no member is left to crew one: a squad that can't be
        // crewed shows unavailable and is never bought, a crewable one still is.
        [Fact]
        public void VehicleAndPredefinedSquadsAreBought()
        {
            Run("shop", "UnlockAllCareerStages\nclick freeGameBtn\npick searchInput Warsaw\nclick searchBtn\npause 20\n" +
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

        // A campaign's start: the welcome mail opened and answered, the duty started; after three
        // duties (a member hired before each of the last two), the duties' mails.
        public class Campaign
        {
            public readonly List<string> Log;
            public readonly List<List<string>> Answers = new List<List<string>>();
            public readonly LevelData Level;
            public GameState State;
            public GameMode Mode;
            public float DutyTime;
            public DateTime DutyStart;

            public Campaign()
            {
                // The duties' mail rules, read once a process: one good duty earns the good-job mail,
                // and no beer takes its place.
                var rules = AfterDutyMails.mailConfig;
                var kept = (rules.goodJobDuties, rules.beerEfficiency);
                (rules.goodJobDuties, rules.beerEfficiency) = (1, 2f);
                const string FinishDuty = "AddReputation 500\nFinishDuty\nwait 5\nclick nextDutyButton\nwait 5\n";
                const string Hire = "click newSquadButton\nclick policeShopButton\nwait 1\nclick VehicleShopGridLabel\nwait 1\nclick TeamMemberShopGridLabel\nwait 1\n" +
                    "click startDeploymentButton\nwait 2\n";
                try
                {
                    Log = Run("campaign", "click campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\n" + ToManagement +
                        "click mailPanelButton\nwait 1\nclick MailHeadlineLabel\nwait 1\nlook\nclick mailOption1\nwait 1\nlook\nclick mailOption1\n" +
                        "click startDeploymentButton\nwait 30\nlook\nEnableCheats\n" + FinishDuty +
                        "click mailPanelButton\nwait 1\nlook\nclick MailHeadlineLabel\nwait 1\nclick mailOption1\nclick mailPanelButton\n" +
                        Hire + FinishDuty + Hire + FinishDuty, () =>
                    {
                        Answers.Add(ManagementTests.Answers());
                        if (GameManager.instance.GameMode == GameMode.DUTY)
                            (State, Mode, DutyTime, DutyStart) = (GameStateManager.instance.CurrentState, GameManager.instance.GameMode, TimeController.TimeSinceDutyStart,
                                DutyDateUtil.GetDutyStartTime(0, GameManager.instance.levelData));
                    });
                }
                finally
                {
                    (rules.goodJobDuties, rules.beerEfficiency) = kept;
                }
                Level = LevelDataHelper.GetLevelData();
            }
        }

        readonly Campaign campaign;

        public ManagementTests(Campaign campaign)
        {
            this.campaign = campaign;
        }

        // The opened start mail shows its answer with its text; answered, it shows none and its
        // option sent the boss's reply, which has no answer to click.
        [Fact]
        public void MailAnswersShowTheMailsOptions()
        {
            MailInstance start = campaign.Level.mails.Single(m => m.id == "mail_start");
            Assert.True(start.seen);
            Assert.Equal(1, start.usedOption);
            Assert.Equal(new[] { "mail_start:Thank you, I am ready." }, campaign.Answers[0]);
            Assert.Equal(new[] { "mail_start:" }, campaign.Answers[1]);
            Assert.Contains("mail_start_reply:", campaign.Answers[3]);
            Assert.Same(start, campaign.Level.mails.Single(m => m.id == "mail_start_reply").inReplyTo);
            Assert.Equal(2, campaign.Log.Count(l => l == "Nothing to click named mailOption1"));
        }

        // The duties' mails: the good job after the first duty, then each hired member's mail from
        // him after the duty that followed his hire, and the vehicle unlocked at the third duty, by
        // its name and its description; none is missing.
        [Fact]
        public void DutiesSendTheirMails()
        {
            var generator = new MailGenerator();
            Assert.Contains(campaign.Level.mails, m => m.id == "mail_goodjob" && m.dutyNr == 2);
            var hired = campaign.Level.mails.Where(m => m.id == "mail_hired").OrderBy(m => m.dutyNr).ToList();
            Assert.Equal(new[] { 3, 4 }, hired.Select(m => m.dutyNr));
            Assert.Equal(campaign.Log.Where(l => l.StartsWith("Bought new temmember ")).Select(l => l.Substring(21, l.LastIndexOf(" (") - 21)),
                hired.Select(m => m.mailData.sender.FullName));
            foreach (MailInstance mail in hired)
            {
                Assert.Contains(mail.mailData.sender, campaign.Level.members.Select(m => m.appearance));
                Assert.Contains(mail.mailData.sender.FullName, generator.GetMailSection(mail.id, "body", mail.bodyProperties.ToList(), null));
            }
            MailInstance vehicle = campaign.Level.mails.Single(m => m.id.StartsWith("mail_vehicle_unlocked") && m.dutyNr == 3);
            string name = LocalizationEditor.LEManager.Get("text.names." + vehicle.mailData.vehicleInstance[0].ofTypeId);
            string description = LocalizationEditor.LEManager.Get("text.descriptions." + vehicle.mailData.vehicleInstance[0].ofTypeId);
            Assert.NotEmpty(name);
            Assert.NotEmpty(description);
            Assert.Contains(name + Environment.NewLine + description, generator.GetMailSection(vehicle.id, "body", vehicle.bodyProperties.ToList(), null));
            Assert.DoesNotContain("Empty mail will not be added", campaign.Log);
        }

        // The start-duty button enters the duty, and its clock runs from the campaign's first day.
        [Fact]
        public void DutyStarts()
        {
            Assert.IsType<DutyState>(campaign.State);
            Assert.Equal(GameMode.DUTY, campaign.Mode);
            Assert.True(campaign.DutyTime > 10f);
            Assert.Equal(new DateTime(2020, 3, 20), campaign.DutyStart.Date);
        }

        // A scenario's start sends a tip; the tip mail's button sends the next until all are sent,
        // then it is gone.
        [Fact]
        public void TipButtonSendsTheNextTip()
        {
            var log = Run("tips", "click scenariosBtn\nclick ScenarioTag(Clone)\nwait 5\nclick medium\nclick startBtn\nwait 60\nclick startButton\nwait 5\n" +
                "click mailPanelButton\nwait 1\n" + string.Concat(Enumerable.Repeat("click MailHeadlineLabel\nwait 1\nclick nextTipButton\nwait 1\n", 3)));

            var tips = LevelDataHelper.GetLevelData().mails.Where(m => m.id == "mail_tip").Select(m => m.version).ToList();
            Assert.Equal(GameContent.instance.GetMailOfType("mail_tip").content.Select(c => c.id).OrderBy(v => v), tips.OrderBy(v => v));
            Assert.Equal(3, log.Count(l => l == "Seen mail mail_tip"));
            Assert.Equal(new[] { "Nothing to click named nextTipButton" }, log.Where(l => l.StartsWith("Nothing to click")));
            Assert.DoesNotContain("Empty mail will not be added", log);
        }
    }
}
