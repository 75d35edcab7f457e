/*
 * Builds a list of localized hints about what an incident scene needs. The hints come from the
 * scene's onsite items, its road block, movement and reaction time, and the suspect weapon text in
 * the scene template. Evaluate runs the checks in a fixed order, and each check appends a
 * HintDetails. UpdateShowInHint later refreshes the dead, armed and arrest entries and the
 * visibility of the stored medical and big-fire hints, then raises updateShowInfo. CheckHorde can
 * replace the whole list with a single horde hint. All text comes from GetLeString, which prefixes
 * each key before the localization lookup.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.utilities.pathfinding;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;
using System.Linq;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.dispatchers;
using LocalizationEditor;
namespace com.drarezo.operator112.gamelogic.incidents
{
    public class SceneHints
    {
        public const int URGENT_REACT_TIME = 550;
        public const int LARGE_TECH_WORK = 120;
        public const int LARGE_FIRE_WORK = 100;
        public const int FEW_PEOPLE_THRESHOLD = 5;
        private IncidentScene scene;
        private IncidentSceneTemplate template;
        /// <summary>
        /// CheckZombie sets this when it finds a zombie suspect; nothing in this class resets it.
        /// </summary>
        public bool hasZombie;
        public List<HintDetails> hints;
        /// <summary>
        /// Kept so CheckMedicalShowInHint can update the medical hint's visibility without
        /// searching hints. It is null until CheckMedical creates the hint.
        /// </summary>
        private HintDetails hintMedical;
        /// <summary>
        /// Plays the same role for the big-fire hint: CheckBigFireRisk sets it and
        /// CheckBigFireRiskShowInHint refreshes it.
        /// </summary>
        private HintDetails hintBigFireRisk;

        public SceneHints(IncidentScene scene, IncidentSceneTemplate template)
        {
            this.scene = scene;
            this.template = template;
            this.hints = new List<HintDetails>();
        }

        /// <summary>
        /// Only CheckWeaponPossibility writes this, and it runs from CheckPolice only when at least
        /// one active suspect exists; otherwise the default value stays.
        /// </summary>
        public WeaponPossiblity WeaponPossiblity { get; private set; }

        /// <summary>
        /// The list is not cleared here, so a second call appends most hint types again. Only the
        /// dead, armed and arrest checks look for an existing entry first.
        /// </summary>
        public void Evaluate()
        {
            CheckPolice();
            CheckMedical();
            CheckFire();
            CheckTech();
            CheckBomb();
            CheckDoctor();
            CheckSearch();
            CheckRoadBlock();
            CheckDead();
            CheckBigFireRisk();
            CheckArrest();
            CheckChase();
            CheckUrgent();
            CheckZombie();
            CheckArmed();

            hints.OrderByDescending((h => h.priority));
        }

        private void CheckPolice()
        {
            // The police hint is raised either by an active suspect that IsNotCitizen accepts or
            // by any active police work item.
            IEnumerable<IncidentOnsiteItem> onsiteItems1 = scene.onsiteItems;
            
            if (onsiteItems1.Any((i => i is IncidentSuspect && i.isActive && this.IsNotCitizen(i))) || onsiteItems1.Any((i => i is IncidentPoliceWork && i.isActive)))
            {
                string description =  GetLeString("policeIntervention");
                HintDetails h = new HintDetails(HintType.POLICE, description, LARGE_FIRE_WORK, Scene.SceneType.POLICE);
                // The count includes every active suspect, citizen or not. One suspect adds
                // oneSuspect, 2 to 4 add fewSuspects, and 5 or more add groupSuspects; the weapon
                // text from the template is appended after that.
                int num = onsiteItems1.OfType<IncidentSuspect>().Count(i => i.isActive);
                if (num > 0)
                {
                    if (num == 1)
                        h.description += GetLeString("oneSuspect");
                    else if (num < 5)
                        h.description += GetLeString("fewSuspects");
                    else
                        h.description += GetLeString("groupSuspects");
                    h.description += CheckWeaponPossibility();
                }
                hints.Add(h);
            }
        }

        private bool IsNotCitizen(IncidentOnsiteItem item)
        {
            if (!(item is IncidentSuspect))
                return false;
            IncidentSuspect incidentSuspect = item as IncidentSuspect;
            // && binds tighter than ||, so a suspect qualifies if in prison, if aggressiveness is
            // above zero, or if bill and reprimandWork are both above zero. A positive bill alone
            // is not enough.
            return incidentSuspect.prison || incidentSuspect.aggressiveness > 0.0 || incidentSuspect.bill > 0 && incidentSuspect.reprimandWork > 0.0;
        }

        private void CheckMedical()
        {
            IEnumerable<IncidentOnsiteItem> onsiteItems = scene.onsiteItems;

            // Only injured persons with hp above zero count, so the dead never raise the medical
            // hint.
            if (onsiteItems.Any((i => i is IncidentInjured incidentInjured && incidentInjured.hp > 0.0 && i.isActive))
                || onsiteItems.Any((i => i is IncidentMedicalWork && i.isActive))) 
            {
                var description =  GetLeString("medicalInvervention");
                HintDetails h = new HintDetails(HintType.MEDIC, description, LARGE_FIRE_WORK, Scene.SceneType.MEDICAL);
                hintMedical = h;
                // Uses the same count bands as the suspect text: 1, 2 to 4, and 5 or more.
                int num = onsiteItems.OfType<IncidentInjured>().Count(i => i.hp > 0.0 && i.isActive);
                if (num > 0)
                {
                    if (num == 1)
                        h.description += GetLeString("oneInjured");
                    else if (num < 5)
                        h.description += GetLeString("fewInjured");
                    else
                        h.description += GetLeString("groupInjured");
                }
                // The hint is always listed, but it is marked visible only when at least one
                // triggering item has showInHint set. This is the same test that
                // CheckMedicalShowInHint repeats later.
                if (onsiteItems.Any((i => i is IncidentInjured incidentInjured && incidentInjured.hp > 0.0 && i.isActive && i.showInHint))
                    || onsiteItems.Any((i => i is IncidentMedicalWork && i.isActive && i.showInHint))) 
                {
                    h.showInHint = true;
                }
                else
                {
                    h.showInHint = false;
                }
                hints.Add(h);
            }
        }

        /// <summary>
        /// Recomputes the stored medical hint's visibility from the current items and returns it,
        /// or returns false when no medical hint exists. The hint itself is never removed here,
        /// even after its items are gone.
        /// </summary>
        bool CheckMedicalShowInHint()
        {
            if (hintMedical != null)
            {
                IEnumerable<IncidentOnsiteItem> onsiteItems = scene.onsiteItems;
                if (onsiteItems.Any((i => i is IncidentInjured incidentInjured && incidentInjured.hp > 0.0 && i.isActive && i.showInHint))
                    || onsiteItems.Any((i => i is IncidentMedicalWork && i.isActive && i.showInHint))) 
                {
                    hintMedical.showInHint = true;
                }
                else
                {
                    hintMedical.showInHint = false;
                }

                return hintMedical.showInHint;
            }
            return false;
        }

        /// <summary>
        /// Refresh pass: CheckArmed and CheckArrest add or remove their hint without duplicating,
        /// and CheckDead adds its hint only when none is present yet.
        /// </summary>
        public void UpdateShowInHint()
        {
            // CheckDead only adds, so once a dead hint is present it stays.
            CheckDead();
            CheckMedicalShowInHint();
            CheckBigFireRiskShowInHint();
            CheckArmed();
            CheckArrest();

            if (updateShowInfo != null)
            {
                updateShowInfo();
            }
        }

        /// <summary>
        /// UpdateShowInHint and CheckHorde raise this event; Evaluate does not.
        /// </summary>
        public event Action updateShowInfo;
        private void CheckTech()
        {
          
            if (scene.onsiteItems.Any(i => i is IncidentTechWork && i.isActive))
            {
                HintDetails hintDetails = new HintDetails(HintType.TECH, GetLeString("fireIntervention"), LARGE_FIRE_WORK, Scene.SceneType.FIRE);
                // Sums workAmount over every tech work item, active or not. A positive total below
                // 120 adds the tech text, a total of 120 or more adds the large text, and a zero
                // total adds nothing.
                float num = 0.0f;
                foreach (IncidentTechWork incidentTechWork in scene.onsiteItems.OfType<IncidentTechWork>())
                    num += incidentTechWork.workAmount;
                if ((double)num > 0.0)
                        hintDetails.description += GetLeString(num < LARGE_TECH_WORK ? "tech" : "largeTech");
                this.hints.Add(hintDetails);
            }
        }

        private void CheckFire()
        {
            if (scene.onsiteItems.Any((i => i is IncidentFireWork && i.isActive)))
            {
                
                HintDetails hintDetails = new HintDetails(HintType.FIRE_UNIT, GetLeString("fireIntervention"), LARGE_FIRE_WORK, Scene.SceneType.FIRE);
                // Uses the same summing with a cutoff of 100. Items of 60 and 50 total 110 and add
                // largeFire, while a single item of 99 adds fire.
                float num = 0.0f;
                foreach (IncidentFireWork incidentFireWork in scene.onsiteItems.OfType<IncidentFireWork>())
                    num += incidentFireWork.workAmount;
                if ((double)num > 0.0)
                    hintDetails.description += GetLeString(num < LARGE_FIRE_WORK ? "fire" : "largeFire");
                this.hints.Add(hintDetails);
            }
        }

        private void CheckBomb()
        {
            if (!scene.onsiteItems.Any((i => i is IncidentDefuseBombWork && i.isActive)))
                return;
            
            hints.Add(new HintDetails(HintType.BOMB, GetLeString("bomb"), 90, Scene.SceneType.POLICE));
        }

        private void CheckDoctor()
        {
            // Any nonzero hpchange counts, whether health is rising or falling.
            if (!scene.onsiteItems.OfType<IncidentInjured>().Any((i => Mathf.Abs(i.hpchange) > 0.0 && i.isActive)))
                return;
          
            hints.Add(new HintDetails(HintType.DOCTOR, GetLeString("heavyInjured"), 90, Scene.SceneType.MEDICAL));
        }

        private void CheckSearch()
        {
            if (!scene.onsiteItems.Any((i => i is IncidentSearchWork && i.isActive)))
                return;
            
            hints.Add(new HintDetails(HintType.SEARCH, GetLeString("search"), 10, Scene.SceneType.SEARCH));
        }

        private void CheckRoadBlock()
        {
            if (scene.roadBlock <= 0.0)
                return;
            
            hints.Add(new HintDetails(HintType.ROAD_BLOCK, GetLeString("roadBlock"), 50, Scene.SceneType.POLICE));
        }

        private void CheckDead()
        {
            // A person typed DEAD counts even when inactive; any other person must be active with
            // hp at or below zero.
            if (!scene.onsiteItems.OfType<IncidentPerson>().Any((p => 
                p.onsiteItemType == OnsiteItemType.DEAD || (p.hp <= 0.0 && p.isActive))
                ))
                return;
            // Skipping when a dead hint is already listed keeps a single one across repeated
            // refreshes.
            if (IndexOfHint(HintType.DEAD) != -1)
                return;
            
            hints.Add(new HintDetails(HintType.DEAD, GetLeString("deceased"), 10, Scene.SceneType.MEDICAL));
        }

        private void CheckBigFireRisk()
        {
            // Without a GameManager or its grids, no hint is added, even for a scene whose id is
            // bigfire.
            if (!MonoBehaviourSingleton<GameManager>.instance ||
                !MonoBehaviourSingleton<GameManager>.instance.GridsParent)
                return;

            var fires = scene.onsiteItems.OfType<IncidentFireWork>();
            bool addHint = false;
            bool showInHint = true;
            if (fires.Count()>0)
            {


                // Fuel is read from the fire grid cell under the scene position. A growing, active
                // fire flagged showInHint on fuelled ground adds the hint as visible.
                if (fires.Any(w => w.workChange > 0.0 && w.isActive && w.showInHint)&& MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.GetFuel(MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.FireGridCell(scene.Location.position)) > 0.0f)
                {
                    addHint = true;
                    showInHint = true;
                }
                // Runs only when the first test did not match: a growing active fire on fuel
                // without the showInHint flag adds the hint hidden.
                if (!addHint && fires.Any(w => w.workChange > 0.0 && w.isActive )
                    && MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.GetFuel(MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.FireGridCell(scene.Location.position)) > 0.0f)
                {
                    addHint = true;
                    showInHint = false;
                }
            }
            // A scene with this id always gets the hint as visible, overriding a hidden result
            // from the tests above.
            if (scene.id == "bigfire")
            {
                addHint = true;
                showInHint = true;
            }

            if (addHint)
            {
                hintBigFireRisk = new HintDetails(HintType.BIG_FIRE, GetLeString("fireSpreading"), 90, Scene.SceneType.FIRE);
                hints.Add(hintBigFireRisk);
                // The flag is set after Add, but the list holds the same object, so the list entry
                // gets the flag too.
                hintBigFireRisk.showInHint = showInHint;
            }
        }

        bool CheckBigFireRiskShowInHint()
        {
            // Repeats only the flagged-fire test. A hint added as hidden becomes visible once a
            // flagged growing fire appears, and it hides again when none remains; a bigfire scene
            // is not forced visible here.
            if (hintBigFireRisk != null)
            {
                bool addHint = false;
                var fires = scene.onsiteItems.OfType<IncidentFireWork>();
                if (fires.Count() > 0)
                {
                    if (fires.Any(w => w.workChange > 0.0 && w.isActive && w.showInHint)
                        && MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.GetFuel(MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.FireGridCell(scene.Location.position)) > 0.0f)
                    {
                        addHint = true;
                    }
                }

                if (addHint)
                {
                    hintBigFireRisk.showInHint = true;
                }
                else
                {
                    hintBigFireRisk.showInHint = false;
                }

                return hintBigFireRisk.showInHint;
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the first hint of that type, or -1 when none is listed.
        /// </summary>
        public int IndexOfHint(HintType hintType)
        {
            var result = -1;
            for (int i = 0; i < hints.Count; i++)
            {
                var hint = hints[i];
                if (hint.type == hintType)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        void CheckArmed()
        {
            bool hasArmed = false;
            // A suspect counts as armed only if it is active and in prison and its weapon id
            // resolves to an equipment type marked IsDangers. An empty or unknown id does not
            // count.
            if ( scene.onsiteItems.OfType<IncidentSuspect>().Any((s => s.prison && s.isActive && !string.IsNullOrEmpty(s.weapon) && Singleton<GameContent>.instance.GetEquipmentTypeById(s.weapon) != null && Singleton<GameContent>.instance.GetEquipmentTypeById(s.weapon).IsDangers))) 
            {
                hasArmed = true;
            }else
            {
                hasArmed = false;
            }

            // The hint is added only when absent and removed when the condition lapses, so
            // UpdateShowInHint can call this again and again without creating duplicates.
            int _index = IndexOfHint(HintType.ARMED);
            if (hasArmed)
            {
                if (_index == -1)
                {
                    this.hints.Add(new HintDetails(HintType.ARMED, GetLeString("armed2"), 5, Scene.SceneType.POLICE));
                }
            }
            else
            {
                if (_index != -1)
                {
                    this.hints.RemoveAt(_index);
                }
            }
        }

        void CheckArrest()
        {
            bool hasArrest = false;
            // Any active suspect in prison raises the arrest hint, using the same add-or-remove
            // pattern as CheckArmed.
            if (scene.onsiteItems.OfType<IncidentSuspect>().Any((s => s.prison && s.isActive)))
            {
                hasArrest = true;
            }
            else
            {
                hasArrest = false;
            }

            int _index = IndexOfHint(HintType.ARREST);
            if (hasArrest)
            {
                if (_index == -1)
                {
                    this.hints.Add(new HintDetails(HintType.ARREST, GetLeString("arrest"), 8, Scene.SceneType.POLICE));
                }
            }
            else
            {
                if(_index!=-1)
                {
                    this.hints.RemoveAt(_index);
                }
            }
        }

        private void CheckChase()
        {
            // Only a moving scene raises the chase hint, and not when it is an easy catch or a
            // horde.
            if (!scene.onMove || scene.easyCatch || scene.horde)
                return;
            
            hints.Add(new HintDetails(HintType.CHASE, GetLeString("chase"), 10, Scene.SceneType.POLICE));
        }

        private void CheckUrgent()
        {
            // The cutoff is inclusive: a timeToReact of 550 adds the hint, 551 does not.
            if (scene.timeToReact > 550.0)
                return;
          
            hints.Add(new HintDetails(HintType.URGENT, GetLeString("urgent"), LARGE_FIRE_WORK, Scene.SceneType.SEARCH));
        }

        /// <summary>
        /// Searches each template suspect's raw properties for the first "weapon" in any case and
        /// keeps the text from there to the next semicolon. A segment without e_fist returns the
        /// armed text at once. A segment with both e_fist and a | marks a possible weapon, and
        /// e_fist alone adds nothing. With no match, or no suspects, it returns an empty string and
        /// NO_WEAPON.
        /// </summary>
        private string CheckWeaponPossibility()
        {
            bool flag = false;
            foreach (GenericIncidentElementTemplate suspect in template.suspects)
            {
                if (suspect.properties.raw != null && suspect.properties.raw.IndexOf("weapon", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string raw = suspect.properties.raw.Substring(suspect.properties.raw.IndexOf("weapon", StringComparison.OrdinalIgnoreCase));
                    if (raw.IndexOf(";") >= 0)
                        raw = raw.Substring(0, raw.IndexOf(";"));
                    // The "e_fist", ";" and "|" searches are case-sensitive, unlike the search for
                    // "weapon".
                    if (raw.IndexOf("e_fist") >= 0)
                    {
                        if (raw.IndexOf("|") >= 0)
                            flag = true;
                    }
                    else
                    {
                        WeaponPossiblity = WeaponPossiblity.ARMED;
                        return GetLeString("armed");
                    }
                }
            }
            if (flag)
            {
                WeaponPossiblity = WeaponPossiblity.POSSIBLE;
                return GetLeString("possiblyArmed");
            }
            WeaponPossiblity = WeaponPossiblity.NO_WEAPON;
            return string.Empty;
        }

        public void CheckZombie()
        {
            foreach (IncidentOnsiteItem onsiteItem in scene.onsiteItems)
            {
                // Stops at the first zombie suspect, active or not, so each call adds at most one
                // infected hint.
                if (onsiteItem is IncidentSuspect && (onsiteItem as IncidentSuspect).zombie)
                {
                    string description = GetLeString("infected");
                    hints.Add(new HintDetails(HintType.INFECTED, description, 99, Scene.SceneType.POLICE));
                    hasZombie = true;
                    break;
                }
            }
        }

        public void CheckHorde(IHord sceneHorde)
        {
            if (sceneHorde != null)
            {
                // A horde discards every earlier hint and leaves one infected hint, whose text is
                // formatted with the horde's approximate count.
                hints.Clear();
                var description = GetLeString("horde");
                hints.Add(new HintDetails(HintType.INFECTED, string.Format(description, sceneHorde.GetApproxCount()), 10, Scene.SceneType.POLICE));
            }

            // Listeners are notified even when no horde is passed and the list is unchanged.
            if (updateShowInfo != null)
            {
                updateShowInfo();
            }
        }

        /// <summary>
        /// For example, the key bomb becomes text.descriptions.sceneHints_bomb before the lookup in
        /// LEManager.Get.
        /// </summary>
        public static string GetLeString(string key) => LEManager.Get("text.descriptions.sceneHints_" + key);



    }
}
