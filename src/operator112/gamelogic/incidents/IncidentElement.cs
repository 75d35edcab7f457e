/*
 * Defines the serializable data of an incident's on-site elements: a shared base with ids,
 * scripted actions and positions, onsite items with work and blocking data, work kinds whose
 * remaining amount team members reduce, and the suspects and injured people. Fields marked
 * fsIgnore are skipped by FullSerializer and hold runtime state only. Each kind reports its
 * experience gain from config.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Location = com.drarezo.worldmaker.data.Location;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;

namespace com.drarezo.operator112.gamelogic.incidents
{
    [Serializable]
    public class IncidentElementBase
    {
        public string id;
        public ExprParsedOrRaw actionOnEnd;
        public ExprParsedOrRaw actionOnIgnore;
        public float? xPos;
        public float? yPos;
        public string spawnArea;
        public bool isActive = true;
        public bool showInHint = true;
        public float sicknessChance = 0;
        public IncidentScene myScene;
    }

    public class IncidentOnsiteItem : IncidentElementBase
    {
        public OnsiteItemType onsiteItemType;
        [fsIgnore] public bool done;
        public WillRun willRun;
        public OnlyFor onlyFor;
        public bool barque;
        public float hpBarque;
        public float hpBarqueMax;
        public OnsiteWork onsiteWork;
        public List<string> blockedBy = new List<string>();
        [fsIgnore] public List<TeamMemberObject> workingMembers = new List<TeamMemberObject>();

        public void RestartPosition()
        {
            xPos = null;
            yPos = null;
        }

        /// <summary>
        /// Exposed to scripts; finishes the mission through LevelDataHelper and always returns 0.
        /// </summary>
        [ScriptCallable]
        public int MissionSuccess(string id)
        {
            LevelDataHelper.FinishMission(id);
            return 0;
        }

        /// <summary>
        /// Base experience for an onsite item; suspects and injured people override it with their
        /// own config values.
        /// </summary>
        public virtual float GetExperienceGain()
        {
            return Singleton<Config>.instance.devConfig.game.baseOnSiteItemExpGain;
        }
    }

    public class IncidentWaypoint : IncidentOnsiteItem
    {
    }

    public class IncidentWork : IncidentOnsiteItem, IWork
    {
        public float workAmount;
        public float workChange;
        public float bill;
        public string icon;

        /// <summary>
        /// For a barque, work means repair: amount times a config multiplier raises hpBarque,
        /// clamped to 0..hpBarqueMax, and the remaining fraction is returned. Example: max 100, hp
        /// 40, amount 10, multiplier 2 gives hp 60 and returns 0.4. Otherwise workAmount drops by
        /// amount, never below 0.
        /// </summary>
        public float ReduceWork(float amount)
        {
            if (barque)
            {
                hpBarque += amount * Singleton<Config>.instance.devConfig.eventConfig.eventZoneEventConfig.howfastFirefighterRepairMultiplayer;
                hpBarque = Mathf.Clamp(hpBarque, 0, hpBarqueMax);
                return GetWorkAmount();
            }
            
            workAmount = Math.Max(0f, workAmount - amount);
            return workAmount;
        }

        /// <summary>
        /// For a barque this is the missing share of its hp: 1 at hp 0, 0 when full.
        /// </summary>
        public float GetWorkAmount()
        {
            if (barque)
            {
                return 1 - (hpBarque / hpBarqueMax);
            }
            
            return workAmount;
        }
    }

    public class IncidentPoliceWork : IncidentWork
    {
    }

    public class IncidentMedicalWork : IncidentWork
    {
    }

    public class IncidentFireWork : IncidentWork
    {
        public bool touchedByTeamMember;
    }

    public class IncidentTechWork : IncidentWork
    {
    }

    public class IncidentSearchWork : IncidentWork
    {
        public string searchingObjectId;
    }

    public class IncidentDefuseBombWork : IncidentWork
    {
    }

    public class IncidentSuspect : IncidentPerson
    {
        public int bill;
        public float aggressiveness;
        public bool prison;
        public float reprimandWork = -1;
        public string faction;
        public TeamMember resolvedBy;
        public string weaponPossibility;
        public bool isCitizen;

        public bool zombie = false;

        /// <summary>
        /// Aggressive, prison-bound or armed suspects get mask name none. Zombie mode applies only
        /// when the zombie DLC flag is set; otherwise the flag is cleared. The base builder runs
        /// last, after these settings.
        /// </summary>
        public override void BuildPersonDetails()
        {
            // random 60% chance for suspect to be criminal
            if (aggressiveness > 0 && Random.value < 0.6f)
            {
                personBuilder.SetCriminal(true);
            }
            if (aggressiveness > 0 || prison || !string.IsNullOrEmpty(weapon))
            {
                personBuilder.SetMaskName("none");
            }

            if (zombie && DLCInfo.ZOMBIE)
            {
                SetZombie();
            }
            else
            {
                zombie = false;
            }

            base.BuildPersonDetails();
        }

        public void SetZombie()
        {
            // Overwrites any configured combat settings, so a zombie is never beaten on
            // aggressiveness and never runs away.
            aggressiveness = float.PositiveInfinity;
            weapon = "e_infected";
            faction = "ZOMBIE";
            willRun = WillRun.NEVER;
        }

        public override float GetExperienceGain()
        {
            return Singleton<Config>.instance.devConfig.game.suspectExpGain;
        }
    }

    public class IncidentInjured : IncidentPerson
    {
        public float hpchange;
        public bool needsHospital;
        public float injuryWorkAmount;
        public TeamMember teamMember;
        public Squad squad;
        /// <summary>
        /// Defaults to an empty action, so it can be invoked without a null check.
        /// </summary>
        public System.Action TakeDamage = () => { };

        public override float GetExperienceGain()
        {
            return Singleton<Config>.instance.devConfig.game.injuredExpGain;
        }
    }
}
