/*
 * Models a dispatcher staff member as a person resource. The constructor rolls actions per minute
 * and a salary derived from them. District assignments are held twice: as District objects for
 * runtime use and as district ids, which are not marked fsIgnore for FullSerializer. Assigning or
 * removing a district updates both sets, the lazily created DispatcherController and the game
 * manager's dispatcher registry. After loading, CheckIfShouldBeAssigned rebuilds the District
 * objects from the stored ids. A static counter hands out list order numbers.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using FullSerializer;
using LocalizationEditor;
using System.Collections.Generic;
using UnityEngine;
using PeopleEnums = com.drarezo.operator112.gamelogic.people.PeopleEnums;

namespace com.drarezo.operator112.gamelogic.dispatchers
{
    public class Dispatcher : PersonResource
    {
        [fsIgnore]
        private DispatcherController dispatcherController;
        [fsIgnore]
        public TeamMemberLabel myLabel;
        [fsIgnore]
        private List<Skill> skillsList;
        [fsIgnore]
        private string occupationName;

        [fsIgnore]
        public HashSet<District> Districts { get; set; }
        /// <summary>
        /// Mirrors Districts by DistrictBounds.id so assignments can be restored with
        /// CheckIfShouldBeAssigned.
        /// </summary>
        public HashSet<long> DistrictsId { get; private set; }
        public int ActionsPerMinute { get; private set; }
        public int OrderInList { get; private set; }
        public int DispatcherSalary { get; private set; }

        /// <summary>
        /// Shared by all dispatchers; it holds the highest order number handed out so far.
        /// </summary>
        public static int assignedDispatchers = 0;
        public static readonly DispatcherStats config = Singleton<Config>.instance.devConfig.game.dispatcherStats;
        public static readonly EconomyConfig economyConfig = Singleton<Config>.instance.devConfig.game.economy;

        /// <summary>
        /// Cache for the voice id; null means no id has been chosen yet.
        /// </summary>
        private int? idVoice;

        [fsIgnore]
        public DispatcherController DispatcherController
        {
            get
            {
                // Created on first access and reused afterwards, so the registry and districts all
                // see the same controller.
                if (dispatcherController == null)
                {
                    dispatcherController = new DispatcherController(this);
                }
                return dispatcherController;
            }
        }

        [fsIgnore]
        public List<Skill> SkillsList
        {
            get
            {
                // Built once; the skill shows ActionsPerMinute against the config.maxAPM cap.
                return skillsList ?? (skillsList = new List<Skill>
                    {
                        new Skill(LEManager.Get("text.descriptions.actionsPerMinute"), ActionsPerMinute, config.maxAPM, false, "{0:0.0}")
                    });
            }
        }

        [fsIgnore]
        public override string OccupationName
        {
            get { return occupationName ?? (occupationName = "DISPATCHER_MID"); }
        }

        public int IdVoice
        {
            get
            {
                // Picks a random id from the list matching the appearance's sex and caches it, so
                // the voice stays the same on later reads.
                if (idVoice == null)
                {
                    if (appearance != null)
                    {
                        if (appearance.appearance.GetSex() == PeopleEnums.Sex.FEMALE)
                        {
                            idVoice = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDFemale[Random.Range(0, MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDFemale.Length)];
                        }
                        else
                        {
                            idVoice = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDMale[Random.Range(0, MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDMale.Length)];
                        }
                    }
                    else
                    {
                        Debug.LogError("Shoud not hapend dispatcher have not appearance");

                        // This fallback is returned without being cached, so each read can give a
                        // different male id.
                        return MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDMale[Random.Range(0, MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.messageDispatcherIDMale.Length)];
                    }
                }
                return idVoice.Value;
            }
        }


        public Dispatcher()
        {
            type = ManagementObject.ObjectType.DISPATCHER;
            // Integer Random.Range excludes its upper bound, so the +1 makes maxAPM reachable;
            // with min 10 and max 20 the result is 10 to 20.
            ActionsPerMinute = Random.Range(config.minAPM, config.maxAPM + 1);
            DispatcherSalary = CalculateSalary(ActionsPerMinute);

            if (DistrictsId == null)
            {
                DistrictsId = new HashSet<long>();
            }
            Districts = new HashSet<District>();
            this.OrderInList = 0;
        }


        public void AssignToArea(District district)
        {
            // HashSet.Add returns false for a district already held, so a repeat assignment
            // changes nothing.
            if (Districts.Add(district))
            {
                // Order is given only on the first district; if the counter is 3, this dispatcher
                // becomes 4.
                if (OrderInList == 0)
                {
                    Dispatcher.assignedDispatchers++;
                    OrderInList = Dispatcher.assignedDispatchers;
                }

                MonoBehaviourSingleton<GameManager>.instance.DispatchersManager.AddDispatcher(DispatcherController);

                // The value returned by the controller's AddDistrict is what the district receives
                // as its dispatcher.
                district.AssignDispatcher(DispatcherController.AddDistrict(district));

                DistrictsId.Add(district.DistrictBounds.id);
            }
        }

        public void RemoveArea(District district)
        {
            if (Districts.Remove(district))
            {
                // Losing the last district clears the order and unregisters the controller. The
                // static counter is not lowered, so later order numbers keep rising.
                if (Districts.Count == 0)
                {
                    OrderInList = 0;
                    MonoBehaviourSingleton<GameManager>.instance.DispatchersManager.RemoveDispacher(DispatcherController);
                }

                DispatcherController.RemoveDistrict(district);

                DistrictsId.Remove(district.DistrictBounds.id);

                if (myLabel != null)
                {
                    myLabel.UpdateElement(this);
                }
                else
                {
                    Debug.LogError("becaus cheat addDispatcherToAllDistricts");
                }
            }
        }

        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            // The hat is set only if none is given, and the age is forced to adult before the base
            // initialisation runs.
            personDetailsBuilder.SetHatIfNull(HatType.DISPATCHER);
            personDetailsBuilder.SetAge(PeopleEnums.Age.ADULT);
            base.InitNew(personDetailsBuilder);
        }

        public void CheckIfShouldBeAssigned(CityArea cityArea)
        {

            // Raises the shared counter to this saved order so that later first assignments get
            // higher numbers than restored ones.
            if (this.OrderInList > Dispatcher.assignedDispatchers)
            {
                Dispatcher.assignedDispatchers = OrderInList;
            }

            // Each matched id is already in DistrictsId, so AssignToArea only grows Districts and
            // re-registers with the controller and the district.
            if (DistrictsId != null && DistrictsId.Count > 0)
            {
                foreach (var district in cityArea.GetAllDistricts())
                {
                    if (DistrictsId.Contains(district.DistrictBounds.id))
                    {
                        AssignToArea(district);

                        // Stops the scan once every stored id has a matching District object.
                        if (DistrictsId.Count == Districts.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public int CalculateSalary(int apm)
        {
            // Example: base 500, cost 2.5 and apm 30 give 575. A random extra from 0 to one below
            // the max, say 13, makes 588. The last step rounds this down to 580.
            int salary = economyConfig.baseSeniorDispatcherUpkeep;

            salary += (int)(economyConfig.dispatcherAPMUpkeepCost * apm) + Random.Range(0, economyConfig.dispatcherMaxRandomUpkeep);

            return salary - (salary % 10);
        }


        protected override int GetPersonPrice()
        {
            return economyConfig.baseDispatcherPrice;
        }

        /// <summary>
        /// Dispatchers have no field skills, so this and the other skill getters return 0.
        /// </summary>
        protected override float GetDrivingSkill()
        {
            return 0;
        }

        public override int GetPriceWithoutGear()
        {
            return GetPersonPrice();
        }

        protected override float GetAccuracySkill()
        {
            return 0;
        }

        protected override float GetSuspectSkill()
        {
            return 0;
        }

        protected override float GetInjuredSkill()
        {
            return 0;
        }

        protected override float GetDyingSkill()
        {
            return 0;
        }

        protected override float GetFireSkill()
        {
            return 0;
        }

        protected override float GetTechSkill()
        {
            return 0;
        }

        protected override float GetSearchSkill()
        {
            return 0;
        }

        protected override float GetBombSkill()
        {
            return 0;
        }

        /// <summary>
        /// Fixed by the constructor's roll and never recalculated.
        /// </summary>
        public override int GetSalary()
        {
            return DispatcherSalary;
        }

        public static Dispatcher RandomDispatcher()
        {
            // InitNew runs after the constructor, so APM and salary are already set when the
            // appearance is built.
            var newDispatcher = new Dispatcher();
            newDispatcher.InitNew(new PersonDetails.Builder());
            return newDispatcher;
        }

        public override bool HasSkills { get { return false; } }
    }
}
