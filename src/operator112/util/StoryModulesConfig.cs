/*
 * Holds career progression and story module data as serializable objects with built-in defaults.
 * CareerConfig lists the career stages in order, with their starting and minimum career points.
 * VehicleAssigmentPerCareerPoints lists vehicle ids and money bonuses against ascending career
 * point thresholds, and CampaignSquadSet lists vehicle ids per service. StoryModulesConfig holds
 * one StoryModuleConfig per game mode, each naming an XML file path and a start module, plus the
 * scenario names. No methods are declared here, so these types only carry values.
 */
using com.drarezo.operator112.gamelogic;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    /// <summary>
    /// One career stage entry. Type ties the entry to a LevelData.CareerStage value, and the mail
    /// and story module fields are ids given as strings.
    /// </summary>
    [Serializable]
    public class CareerStage
    {
        public LevelData.CareerStage Type;
        public string extraStoryModule;
        /// <summary>
        /// In every default stage in CareerConfig, initialCareerPoints is above
        /// minToSpendCareerPoints: 6 over 1, 12 over 9, 45 over 35 and 300 over 40.
        /// </summary>
        public int initialCareerPoints;
        public int minToSpendCareerPoints;
        public string welcomeMail;
    }
    /// <summary>
    /// A table of 31 entries whose careerPointsRequired values rise strictly from 1 to 250. The
    /// steps are small at first (1, 3, 6, 7, 9, 10) and widen to 5, 10, 20 and then 30. The array
    /// stays in the order written, since nothing here sorts it.
    /// </summary>
    [Serializable]
    public class VehicleAssigmentPerCareerPoints
    {
        /// <summary>
        /// Built from object initializers on VehiclePreCareerPointsConfig. The first entry, at 1
        /// point, has the longest list with five ids, and every later entry lists one to four ids.
        /// </summary>
        public VehiclePreCareerPointsConfig[] vehiclePerCareerPoints =
            new VehiclePreCareerPointsConfig[] {
                new VehiclePreCareerPointsConfig() {
                    // Entries that set no moneyBonus keep the int default of 0; in this table,
                    // that applies to the 1, 3, 6, 9, 20, 50 and 80 thresholds. The same ids recur
                    // across many entries, and the entry at 60 lists ve_medbike twice, with the
                    // List keeping both items.
                    careerPointsRequired = 1,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_polvan",
                        "ve_medvan",
                        "ve_medtrans",
                        "ve_firetruck"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 3,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_techtruck"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 6,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medvan",
                        "ve_firetruck"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 7,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_polbike",
                        "ve_medbike"
                    },
                    moneyBonus = 90000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 9,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polbike",
                        "ve_firevan"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 10,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medvan"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 15,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medcar",
                        "ve_firetank"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 20,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_swatvan",
                        "ve_polcannon",
                        "ve_medheli",
                        "ve_ladder"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 25,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_firetruck"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 30,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polvan",
                        "ve_medtrans"
                    },
                    moneyBonus = 90000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 35,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medvan",
                        "ve_firetruck"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 40,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_speedcar",
                        "ve_techtruck"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 45,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medcar"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 50,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polheli",
                        "ve_medvan"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 55,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_fireheli"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 60,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medbike",
                        "ve_medbike"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 65,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_medvan"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 70,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polvan"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 75,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_swatvan",
                        "ve_medtrans"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 80,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar"
                    }
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 85,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_medvan"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 90,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medvan"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 95,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polpickup",
                        "ve_medtrans"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 100,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 110,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medvan",
                        "ve_firetruck"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 120,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polvan"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 140,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_unmarked",
                        "ve_medtrans"
                    },
                    moneyBonus = 90000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 160,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_medcar"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 190,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar",
                        "ve_medheli"
                    },
                    moneyBonus = 120000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 220,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polcar"
                    },
                    moneyBonus = 75000
                },
                new VehiclePreCareerPointsConfig() {
                    careerPointsRequired = 250,
                    vehicleToAdd = new List<string>()
                    {
                        "ve_polhelibig",
                        "ve_medtrans"
                    },
                    moneyBonus = 120000
                },
            };
    }
    [Serializable]
    public class VehiclePreCareerPointsConfig
    {
        /// <summary>
        /// Because this is a uint, a threshold cannot be negative; every value in the table fits
        /// easily.
        /// </summary>
        public uint careerPointsRequired;
        /// <summary>
        /// This field has no initializer, so it stays null unless set; every entry in the default
        /// table sets it.
        /// </summary>
        public List<string> vehicleToAdd;
        /// <summary>
        /// Defaults to 0 when an entry leaves it out. The table uses only 75000, 90000 and 120000.
        /// </summary>
        public int moneyBonus;
    }
    /// <summary>
    /// Career stage settings: two boolean switches, both off by default, the ordered milestones,
    /// and the stage used on entry.
    /// </summary>
    [Serializable]
    public class CareerConfig
    {
        public bool forceShowCareerStages = false;
        public bool unlockAllCareerStages = false;

        /// <summary>
        /// Four milestones in the order JUNIOR, MIDDLE, SENIOR, PRINCIPAL. initialCareerPoints
        /// rises 6, 12, 45, 300 and minToSpendCareerPoints rises 1, 9, 35, 40. SENIOR and PRINCIPAL
        /// share the same welcome mail id.
        /// </summary>
        public CareerStage[] milestones = new CareerStage[] {
            new CareerStage() {
                // Each stage names its own extraStoryModule id, following the sm_<stage>_unlocking
                // pattern.
                Type = LevelData.CareerStage.JUNIOR,
                extraStoryModule = "sm_junior_unlocking",
                initialCareerPoints = 6,
                minToSpendCareerPoints = 1,
                welcomeMail = "mail_start"
            },
            new CareerStage() {
                Type = LevelData.CareerStage.MIDDLE,
                extraStoryModule = "sm_middle_unlocking",
                initialCareerPoints = 12,
                minToSpendCareerPoints = 9,
                welcomeMail = "mail_career_startok_freegame"
            },
            new CareerStage() {
                Type = LevelData.CareerStage.SENIOR,
                extraStoryModule = "sm_senior_unlocking",
                initialCareerPoints = 45,
                minToSpendCareerPoints = 35,
                welcomeMail = "mail_promote_chief"
            },
            new CareerStage() {
                Type = LevelData.CareerStage.PRINCIPAL,
                extraStoryModule = "sm_principal_unlocking",
                initialCareerPoints = 300,
                minToSpendCareerPoints = 40,
                welcomeMail = "mail_promote_chief"
            }
        };

        /// <summary>
        /// Defaults to MIDDLE, the second milestone in the array, so the JUNIOR entry is not the
        /// default entry stage.
        /// </summary>
        public LevelData.CareerStage entryCareerStage = LevelData.CareerStage.MIDDLE;
    }
    /// <summary>
    /// Three vehicle id lists, one per service. The medical list names ve_medvan twice, and the
    /// List keeps both, so it has two items rather than one.
    /// </summary>
    [Serializable]
    public class CampaignSquadSet
    {
        public List<string> police = new List<string>
            {
                "ve_polvan",
                "ve_polcar"
            };

        public List<string> medical = new List<string>
            {
                "ve_medvan",
                "ve_medvan"
            };

        public List<string> fire = new List<string>
            {
                "ve_firetruck",
                "ve_techtruck",
                "ve_firetank"
            };
    }

    /// <summary>
    /// Settings for one story module set: the XML path, the start module name, two chances and a
    /// year length.
    /// </summary>
    [Serializable]
    public class StoryModuleConfig
    {
        public string StoryModulesPath;
        public string StartModuleName;

        /// <summary>
        /// Unity's Range attribute only bounds the Inspector slider, so values assigned in code or
        /// loaded from data are not clamped by it. Both chances default to 1.0, the top of their
        /// range.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float ChanceFor1SM = 1.0f;
        [Range(0.0f, 1.0f)]
        public float ChanceFor2SM = 1.0f;

        /// <summary>
        /// The Inspector range is 0 to 100, and the default of 36 lies inside it.
        /// </summary>
        [Range(0, 100)]
        public int YearLength = 36;
    }
    [Serializable]
    public class StoryModulesConfig
    {
        /// <summary>
        /// Each mode's StoryModuleConfig is built with an object initializer that sets only the
        /// path and the start module. As a result, ChanceFor1SM, ChanceFor2SM and YearLength keep
        /// their defaults of 1.0, 1.0 and 36 in every mode.
        /// </summary>
        public bool printActiveStoryModules;
        /// <summary>
        /// The campaign and freegame paths follow the pattern
        /// Story_Module/storyModules_&lt;name&gt;.xml, with the start module id given separately.
        /// </summary>
        public StoryModuleConfig campaign = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_campain.xml",
            StartModuleName = "sm_campaign"
        };

        public StoryModuleConfig freegame = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_freegame.xml",
            StartModuleName = "sm_freegame_loop"
        };

        public StoryModuleConfig sc = new StoryModuleConfig()
        {
            StoryModulesPath = "storyModules_scenario.xml",
            StartModuleName = "sm_scenario"
        };

        /// <summary>
        /// The water, pandemic and last-duty sets are built the same way, as a relative path plus a
        /// start module field.
        /// </summary>
        public StoryModuleConfig campaignWater = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_water_campaign.xml",
            StartModuleName = "sm_water_campaign"
        };

        public StoryModuleConfig freegamePandemic = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_pandemic_freegame.xml",
            StartModuleName = ""
        };

        public StoryModuleConfig campaignPandemic = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_pandemic_campaign.xml",
            StartModuleName = "sm_pandemic_campaign"
        };

        public StoryModuleConfig freegameWater = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_water_freegame.xml",
            StartModuleName = ""
        };

        public StoryModuleConfig freegameLastDuty = new StoryModuleConfig()
        {
            StoryModulesPath = "Story_Module/storyModules_last_freegame.xml",
            StartModuleName = ""
        };

        /// <summary>
        /// This value starts and ends with a slash, whereas the StoryModulesPath values above have
        /// no leading slash.
        /// </summary>
        public string scenariosDirectory = "/Story_Module/Scenarios/";
        /// <summary>
        /// Three scenario module ids, one each for easy, medium and hard, held as plain strings
        /// next to the directory above.
        /// </summary>
        public string scenarioEasy = "sm_scenario_easy";
        public string scenarioMid = "sm_scenario_medium";
        public string scenarioHard = "sm_scenario_hard";
    }
}
