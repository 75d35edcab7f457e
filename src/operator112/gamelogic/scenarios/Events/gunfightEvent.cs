/*
 * Builds a gunfight scenario tied to one operator call. The constructor fixes the injured answer,
 * the suspect-count answer and the weapon class, either from the given answers or by random pick,
 * and stores a road location under the call id. StartEvent either starts the call with those
 * planned answers or waits for a conversation to obtain its incident, and both paths end in
 * ChangeValueOfIncident. That method activates the chosen numbers of suspects and injured on the
 * incident's first scene, arms and tasks each onsite suspect, and hooks TargetPolice so that
 * suspects look for targets when a vehicle enters the site.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class GunfightEvent : ScenarioEvent, IOperatorCall
    {

        private readonly string CALL_ID =
            Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig.callId;
        private CoroutineResponse<Incident> gunfightIncident;
        private int injuredNumber;
        private int howManyNumber;
        private string randomWeapons;
         
        /// <summary>
        /// Candidate weapon name, paired with the weight it gets in GetRandomWeapons.
        /// </summary>
        private struct Weapon
        
        {
            public string name;
            public float propabilty;

            public Weapon(string name, float propabilty)
            {
                this.name = name;
                this.propabilty = propabilty;
            }
        }

        public GunfightEvent(string eventId, string callId, EventParam[] answers) :
            base(eventId, callId)
        {
            this.answers = answers;
            // Must run before the firearms pick below, which reads possibleOutcome["firearms"]
            // directly.
            FillPossibleOutcome();
            var randomInjuredNumber = ChooseFromAnswersOrRandom("injured", answers);
            var randomHowManyNumber = ChooseFromAnswersOrRandom("how_many", answers);
            randomWeapons = possibleOutcome["firearms"].RandomElement();

            var location = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);

            // Stores a road point for this call id in the spawner's location cluster.
            GameManager.instance.IncidentSpawner.locationCluster[CALL_ID] = location;
            this.injuredNumber = GetInjuredNumber(randomInjuredNumber);
            this.howManyNumber = GetHowManyNumber(randomHowManyNumber);

            // Planned answers handed to the call; the suspect count is stored under "howmany", the
            // key OverrideAnswers reads, not under "how_many" as in possibleOutcome.
            this.planedAnswered = new NiceDictionary<string, string>
            {
                {
                    "injured", randomInjuredNumber
                },
                {
                    "howmany", randomHowManyNumber
                },
                {
                    "firearms", randomWeapons
                },
            };
        }

        public override void StartEvent()
        {
            // With answerCalls set, the event starts its own call and applies the incident changes
            // once the call scene is reached. Otherwise it waits for eventConversation to be set,
            // places the call at a location, and applies the changes once the incident response
            // exists.
            if (this.answerCalls)
            {
                var startEventTrigger = CALL_ID;
                var variables = this.planedAnswered;
                bool retryEnabled = Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                    .useCallScheduling;

                var startCall = new StartCallEventAction(startEventTrigger,
                    variables, "1", null, false, retryEnabled);

                EnqueueEvent(startCall);

                var incidentChange =new WaitForCallSceneEventAction(this.CALL_ID,
                    ChangeValueOfIncident, false, null,true); 
                
                EnqueueEvent(incidentChange);
            }
            else
            {
                EnqueueEvent(new WaitUntilEventAction(() => this.eventConversation != null, ()  =>
                {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out gunfightIncident));
                    EnqueueEvent(new WaitUntilEventAction(() => this.gunfightIncident != null, ChangeValueOfIncident, true));
                }, true));
            }
        }

        /// <summary>
        /// Maps an injured answer to a count; Unity's integer Random.Range excludes its maximum, so
        /// "threefive" gives 3 to 5 and "morethanfive" gives 6 or 7. Unknown answers log an error
        /// and give 0.
        /// </summary>
        private int GetInjuredNumber(string randomInjuredNumber)
        {
            switch (randomInjuredNumber)
            {
                case "none":
                    return 0;

                case "onehurt":
                    return 1;

                case "threefive":
                    return Random.Range(3, 6);

                case "morethanfive":
                    return Random.Range(6, 8);
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", randomInjuredNumber);
            return 0;
        }

        /// <summary>
        /// "twothree" gives 2 or 3 and "morethan" gives 5 to 7, because the integer maximum is
        /// exclusive; unknown answers log an error and give 0.
        /// </summary>
        private int GetHowManyNumber(string randomHowManyNumber)
        {
            switch (randomHowManyNumber)
            {
                case "onlyone":
                    return 1;

                case "twothree":
                    return Random.Range(2, 4);

                case "morethan":
                    return Random.Range(5, 8);
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", randomHowManyNumber);
            return 0;
        }


        /// <summary>
        /// Picks one weapon name for the given class from a set built with each weapon's configured
        /// propabilty as its weight. It is called once per suspect, so suspects of one incident can
        /// carry different weapons. Unknown classes log an error and return "e_fist".
        /// </summary>
        private string GetRandomWeapons(string randomWeapons)
        {
            var weaponSet = new WeightedSet<Weapon>(w => w.propabilty);

            switch (randomWeapons)
            {
                case "firearmsguns":
                    weaponSet.Add(new Weapon("e_pistol",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.firearmsguns_e_pistol));

                    weaponSet.Add(new Weapon("e_taser",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.firearmsguns_e_taser));

                    weaponSet.Add(new Weapon("e_knife",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.firearmsguns_e_knife));

                    var weapon = weaponSet.RandomElement();
                    return weapon.name;

                case "machineguns":
                    weaponSet.Add(new Weapon("e_shotgun",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.machineguns_e_shotgun));

                    weaponSet.Add(new Weapon("e_rifle",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.machineguns_e_rifle));

                    weaponSet.Add(new Weapon("e_pistol",
                        Singleton<Config>.instance.devConfig.eventConfig.gunfightEventConfig
                            .gunfightWeaponProbabilityConfig.machineguns_e_pistol));

                    return weaponSet.RandomElement().name;
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", randomWeapons);
            return "e_fist";
        }

        private void ChangeValueOfIncident()
        {
            // When no response came from SetLocationForCall, as on the answerCalls path, the
            // incident is taken from the conversation scene open in the call window.
            gunfightIncident = gunfightIncident ?? new CoroutineResponse<Incident>()
            {
                responseObject = GameManager.instance.incidentInfo.CallWindow.currentConversationScene.incident
            };

            var onSiteItems = gunfightIncident.responseObject.scenes[0].IncidentScene.onsiteItems;
            var suspects = onSiteItems.Where(p => p is IncidentSuspect).ToList();
            // Activates the first howManyNumber suspect items of scene 0; for example, "twothree"
            // rolled to 2 activates the first two.
            for (int i = 0; i < howManyNumber; i++)
            {
                suspects[i].isActive = true;
            }

            var onsiteSuspects = OnsiteLogic.GetSuspects(gunfightIncident.responseObject.scenes[0].Onsite);

            var injureds = onSiteItems.Where(p => p is IncidentInjured).ToList();

            // Weapons and WaitForTargetTask go to the suspects returned by OnsiteLogic for the
            // scene's onsite, one weapon roll each.
            foreach (var suspect in onsiteSuspects)
            {
                suspect.suspect.weapon = GetRandomWeapons(this.randomWeapons);
                suspect.EnqueueTask(new WaitForTargetTask(suspect, gunfightIncident.responseObject.scenes[0].IncidentScene));
            }
            
            for (int i = 0; i < injuredNumber; i++)
            {
                injureds[i].isActive = true;
            }
            
            var onsite = gunfightIncident.responseObject.scenes[0].Onsite;
            // Subscribed after every suspect has its WaitForTargetTask queued, so a vehicle
            // entering the site queues each FindTargetTask after it.
            onsite.VehicleEnterOnSite += TargetPolice;
            // Runs only after all the isActive flags above are set.
            onsite.UpdateIsActiveStateOfOnSiteObjs();
        }

        /// <summary>
        /// Handler for VehicleEnterOnSite; queues a FindTargetTask, with false as its last
        /// argument, on every onsite suspect of scene 0.
        /// </summary>
        private void TargetPolice()
        {
            var onsiteSuspects = OnsiteLogic.GetSuspects(gunfightIncident.responseObject.scenes[0].Onsite);
            foreach (var onsiteSuspect in onsiteSuspects)
            {
                onsiteSuspect.EnqueueTask(new FindTargetTask(onsiteSuspect,
                    gunfightIncident.responseObject.scenes[0].IncidentScene,false));
            }
        }

        /// <summary>
        /// Registers the answer options for each question; the strings must match the cases in
        /// GetInjuredNumber, GetHowManyNumber and GetRandomWeapons, or those methods log an error.
        /// </summary>
        public void FillPossibleOutcome()
        {
            this.possibleOutcome.Add("injured",
                new List<string> { "none", "onehurt", "threefive", "morethanfive" });

            this.possibleOutcome.Add("how_many",
                new List<string> { "onlyone", "twothree", "morethan" });

            this.possibleOutcome.Add("firearms",
                new List<string> { "firearmsguns", "machineguns"});
        }
        
        public override bool CheckPrerequisites()
        {
            // The call id must be spawnable in the scenario conversations before the base checks
            // run.
            if (!GameManager.instance.ScenarioConversations.CanSpawnCall(this.CALL_ID))
            {
                return false;
            }

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // One call, the one started or awaited under CALL_ID.
            return 1;
        }

        public override void OverrideAnswers(EventParam[] answers)
        {
            // After the base override, the counts are recomputed from whatever planedAnswered
            // holds under each key, which rerolls ranged counts; the weapon class stays as chosen
            // in the constructor.
            base.OverrideAnswers(answers);
            if (this.planedAnswered.ContainsKey("injured"))
            {
                this.injuredNumber = this.GetInjuredNumber(this.planedAnswered["injured"]);
            }
            if (this.planedAnswered.ContainsKey("howmany"))
            {
                this.howManyNumber = this.GetHowManyNumber(this.planedAnswered["howmany"]);
            }
        }

    }
}
