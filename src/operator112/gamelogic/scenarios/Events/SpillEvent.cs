/*
 * Runs a road spill scenario. The constructor picks one random outcome for each of five topics:
 * how it happened, injuries, cargo, leak and traffic. It records these picks in planedAnswered.
 * With answerCalls set, StartEvent queues a call that carries those answers and applies the
 * outcomes when the call scene arrives. Otherwise it waits for an event conversation, places the
 * incident through SetLocationForCall, and applies the outcomes once that incident response
 * exists. ChangeValueOfIncident then sets the road block and jam, the active injured, the
 * background elements and two tech work items to match.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using System;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
  public class SpillEvent : ScenarioEvent, IOperatorCall
  {
    /// <summary>
    /// The call id comes from the spill event config. It is used to start the call, to wait for its
    /// scene and for the spawn check in CheckPrerequisites.
    /// </summary>
    private readonly string CALL_ID = Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.callId;
    private string randomHappen = "";
    private string randomInjured = "";
    private string randomCont = "";
    private string randomLeak = "";
    private string randomTraffic = "";
    /// <summary>
    /// ChangeValueOfIncident sets this scene before calling the helper methods below, and they read
    /// it, so none of them can run on their own first.
    /// </summary>
    private Scene scene;
    /// <summary>
    /// Only SetLocationForCall fills this. It stays null on the answerCalls path, which is how
    /// ChangeValueOfIncident tells the two paths apart.
    /// </summary>
    private CoroutineResponse<Incident> spillIncident;

    public SpillEvent(string eventId, string callId)
      : base(eventId, callId)
    {
      // This must run before the random picks below, because they read its keys.
      FillPossibleOutcome();
      Location location = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);
      // Stores a road location under the c_op_spill key in the spawner's locationCluster.
      GameManager.instance.IncidentSpawner.locationCluster["c_op_spill"] = location;
      randomHappen = possibleOutcome["happen"].RandomElement<string>();
      randomInjured = possibleOutcome["injured"].RandomElement<string>();
      randomCont = possibleOutcome["cont"].RandomElement<string>();
      randomLeak = possibleOutcome["leak"].RandomElement<string>();
      randomLeak = "leak_no";
      randomTraffic = possibleOutcome["traffic"].RandomElement<string>();
      planedAnswered = new NiceDictionary<string, string>()
      {
        {
          "happen",
          randomHappen
        },
        {
          "injured",
          randomInjured
        },
        {
          "cont",
          randomCont
        },
        {
          "leak",
          randomLeak
        },
        {
          "traffic",
          randomTraffic
        }
      };
    }

    public override void StartEvent()
    {
      if (answerCalls)
      {
        string spillCallId = CALL_ID;
        NiceDictionary<string, string> planedAnswered = this.planedAnswered;
        bool useCallScheduling = Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.useCallScheduling;
        EnqueueEvent(new StartCallEventAction(spillCallId, planedAnswered, "1", null, false, useCallScheduling));
        // On this path ChangeValueOfIncident runs when the scene for CALL_ID is ready, and
        // spillIncident is still null at that point.
        EnqueueEvent(new WaitForCallSceneEventAction(CALL_ID, new Action(ChangeValueOfIncident), false, null, true));
      }else
      {
        // The inner actions are queued only once eventConversation is set, because
        // SetLocationForCall is given that conversation.
        EnqueueEvent(new WaitUntilEventAction(() => this.eventConversation != null, () =>
        {
          EnqueueEvent(new SetLocationForCall(eventConversation, out spillIncident, null));
          EnqueueEvent(new WaitUntilEventAction(() => spillIncident != null, ChangeValueOfIncident, true));
        }, true));
      }
    }

    public void FillPossibleOutcome()
    {
      possibleOutcome.Add("happen", new System.Collections.Generic.List<string>()
      {
        "happen_slide",
        "happen_car",
        "happen_truck"
      });
      possibleOutcome.Add("injured", new System.Collections.Generic.List<string>()
      {
        "injured_none",
        "injured_medium",
        "injured_big"
      });
      possibleOutcome.Add("cont", new System.Collections.Generic.List<string>()
      {
        "cont_petrol",
        "cont_oil",
        "cont_chemicals",
        "cont_beer",
        "cont_water",
        "cont_milk",
        "cont_drink"
      });
      possibleOutcome.Add("leak", new System.Collections.Generic.List<string>()
      {
        "leak_no",
        "leak_dontknow",
        "leak_leak",
        "leak_all"
      });
      possibleOutcome.Add("traffic", new System.Collections.Generic.List<string>()
      {
        "traffic_none",
        "traffic_diffy",
        "traffic_blocked"
      });
    }

    private void ChangeValueOfIncident()
    {
      // Uses the first scene of the placed incident when there is one; on the call path it uses
      // the scene now open in the call window.
      scene = spillIncident != null ? spillIncident.responseObject.scenes[0] : GameManager.instance.incidentInfo.CallWindow.currentConversationScene;
      // Any traffic outcome other than none blocks the road and starts congestion on the scene's
      // road. The jam size is then multiplied by the factor from GetRoadBlockAmount.
      if (!randomTraffic.Equals("traffic_none"))
      {
        scene.IncidentScene.roadBlock = 1f;
        scene.IncidentScene.jamTree = GameManager.instance.roadblockJamController.StartCongestion(scene.IncidentScene.Location.road, false, 1100);
        scene.IncidentScene.jamTree.size *= GetRoadBlockAmount();
      }
      var onsiteItems = scene.IncidentScene.onsiteItems;
      var onSiteData = (from s in onsiteItems
        where s is IncidentInjured
        select s).ToList<IncidentOnsiteItem>();
      // The first IncidentSuspect goes to GetAmountOfInjured, which deactivates it for the medium
      // and big injury outcomes.
      int amountOfInjured = GetAmountOfInjured(onsiteItems.First((IncidentOnsiteItem i) => i is IncidentSuspect) as IncidentSuspect);
      // The first amountOfInjured injured items, in onsite order, are activated, and the rest keep
      // their current state.
      for (int i = 0; i < amountOfInjured; ++i)
      {
        onSiteData[i].isActive = true;
      }
      var onsiteTechWork = (from s in onsiteItems
        where s is IncidentTechWork
        select s).ToList<IncidentOnsiteItem>();
      // techWork1 takes its work amount from the happen outcome. techWork2 is adjusted first by
      // the cargo outcome and then by the leak outcome, so a leak change applies on top of the
      // cargo change.
      IncidentTechWork techWork1 = (IncidentTechWork) onsiteTechWork.First((IncidentOnsiteItem s) => s is IncidentTechWork && s.id.Equals("techWork1"));
      SetOptionsForHappen(techWork1);
      IncidentTechWork techWork2 = (IncidentTechWork) onsiteTechWork.First((IncidentOnsiteItem s) => s is IncidentTechWork && s.id.Equals("techWork2"));
      // Only the first timer of the scene is used, and ActivateTechWork turns it on for petrol
      // cargo.
      IncidentTimer incidentTimer = scene.IncidentScene.timers[0];
      ActivateTechWork(techWork2, incidentTimer);
      ModifyTechWork(techWork2);
      // This runs last so that the onsite objects pick up every isActive change made above.
      scene.Onsite.UpdateIsActiveStateOfOnSiteObjs();
    }

    /// <summary>
    /// Activates the tech work and sets its work amount by cause: slide 400, car 700, truck 1000.
    /// It also hides the background elements that don't belong to that cause. An unknown value only
    /// logs an error and leaves the existing amount in place.
    /// </summary>
    private void SetOptionsForHappen(IncidentTechWork techWork)
    {
      techWork.isActive = true;
      string key = this.randomHappen;
      if (key != null)
      {
        switch (key)
        {
          case "happen_slide":
            this.scene.IncidentScene.SetBackgroundElement("car", 0.0f);
            this.scene.IncidentScene.SetBackgroundElement("secondTanker", 0.0f);
            techWork.workAmount = 400f;
            return;
          case "happen_car":
            this.scene.IncidentScene.SetBackgroundElement("secondTanker", 0.0f);
            techWork.workAmount = 700f;
            return;
          case "happen_truck":
            this.scene.IncidentScene.SetBackgroundElement("car", 0.0f);
            techWork.workAmount = 1000f;
            return;
        }
      }
      UnityEngine.Debug.LogErrorFormat("No value: {0} in switch", this.randomHappen);
    }

    /// <summary>
    /// injured_none still returns the configured injured_small count. The medium and big outcomes
    /// draw from their configured min and max, and the int overload of Random.Range excludes the
    /// max. Unknown values log an error and activate no one.
    /// </summary>
    private int GetAmountOfInjured(IncidentSuspect driver)
    {
      string key = this.randomInjured;
      if (key != null)
      {
        switch (key)
        {
          case "injured_none":
            return Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.AmountOfInjuredConfig.injured_small;
          case "injured_medium":
            driver.isActive = false;
            return UnityEngine.Random.Range(Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.AmountOfInjuredConfig.injured_medium_min, Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.AmountOfInjuredConfig.injured_medium_max);
          case "injured_big":
            driver.isActive = false;
            return UnityEngine.Random.Range(Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.AmountOfInjuredConfig.injured_big_min, Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.AmountOfInjuredConfig.injured_big_max);
        }
      }
      UnityEngine.Debug.LogErrorFormat("No value: {0} in dictionary", this.randomInjured);
      return 0;
    }

    /// <summary>
    /// Petrol and oil each add 300 to the existing work amount, so 500 becomes 800, and petrol also
    /// starts the timer. Any other cargo leaves both unchanged.
    /// </summary>
    private void ActivateTechWork(IncidentTechWork techWork, IncidentTimer timer)
    {
      techWork.isActive = true;
      string key = this.randomCont;
      if (key != null)
      {
        switch (key)
        {
          case "cont_petrol":
            techWork.workAmount += 300f;
            timer.isActive = true;
            break;
          case "cont_oil":
            techWork.workAmount += 300f;
            break;
        }
      }
    }

    /// <summary>
    /// A leak_no outcome deactivates the work that ActivateTechWork just enabled. leak_leak and
    /// leak_all map to effects 0 and 1 of the overload below.
    /// </summary>
    private void ModifyTechWork(IncidentTechWork techWork)
    {
      string key = this.randomLeak;
      if (key != null)
      {
        switch (key)
        {
          case "leak_no":
            techWork.isActive = false;
            return;
          case "leak_dontknow":
            // Random.Range(0, 3) yields 0, 1 or 2. The value 2 falls to the default case, which
            // hides the spill background.
            this.ModifyTechWork(techWork, UnityEngine.Random.Range(0, 3));
            return;
          case "leak_leak":
            this.ModifyTechWork(techWork, 0);
            return;
          case "leak_all":
            this.ModifyTechWork(techWork, 1);
            return;
        }
      }
      UnityEngine.Debug.LogErrorFormat("No value: {0} in dictionary", this.randomLeak);
    }

    /// <summary>
    /// Index 0 raises workChange by one, index 1 adds 200 work, and any other index hides the spill
    /// background element.
    /// </summary>
    private void ModifyTechWork(IncidentTechWork techWork, int index)
    {
      switch (index)
      {
        case 0:
          ++techWork.workChange;
          break;
        case 1:
          techWork.workAmount += 200f;
          break;
        default:
          this.scene.IncidentScene.SetBackgroundElement("spill", 0.0f);
          break;
      }
    }

    /// <summary>
    /// Returns the configured multiplier for the jam size. An unknown traffic value logs an error
    /// and returns 0.
    /// </summary>
    private float GetRoadBlockAmount()
    {
      string key = this.randomTraffic;
      if (key != null)
      {
        switch (key)
        {
          case "traffic_none":
            return Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.RoadBlockAmountConfig.traffic_none;
          case "traffic_diffy":
            return Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.RoadBlockAmountConfig.traffic_diffy;
          case "traffic_blocked":
            return Singleton<Config>.instance.devConfig.eventConfig.spillEventConfig.RoadBlockAmountConfig.traffic_blocked;
        }
      }
      UnityEngine.Debug.LogErrorFormat("No value: {0} in dictionary", this.randomTraffic);
      return 0.0f;
    }

    /// <summary>
    /// The event can start only when the conversation manager allows CALL_ID and the base checks
    /// pass.
    /// </summary>
    public override bool CheckPrerequisites()
    {
      if (!GameManager.instance.ScenarioConversations.CanSpawnCall(CALL_ID))
        return false;
      return base.CheckPrerequisites();
    }

    public override int GetCallCount()
    {
      return 1;
    }
  }
}
