/*
 * A list row for one Scene. It shows the scene's title and icon, plus counts of police, medical
 * and fire units that are on site or on the way, and a click is passed on to the scene.
 * UpdateElementData sets the title and subscribes to the scene's icon-change event.
 * OnSetupElementData hides the count badges and subscribes to the unit-change events of Element
 * and Element.Onsite. OnDespawnElementData removes all of these handlers before the base despawn
 * runs, so a pooled row does not keep reacting to its previous scene.
 */
using System.Linq;
using TMPro;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using com.drarezo.operator112.gamelogic.onsite;
using static com.drarezo.operator112.gamelogic.ManagementObject;

namespace com.drarezo.operator112.UI.ingame
{
  public class SceneListTag : ClickableListElement<Scene>
  {
    [SerializeField] private TextMeshProUGUI sceneName;
    [SerializeField] private TextMeshProUGUI sceneTime;

    [SerializeField] private TextMeshProUGUI policeUnitCount;
    [SerializeField] private TextMeshProUGUI medicUnitsCountText;
    [SerializeField] private TextMeshProUGUI fireUnitsCountText;

    [SerializeField] private UISceneIcon uiSceneIcon;

    private Scene currentScene;

    private float timer;

    private Scene lastScene;

    private int lastSecond = -1; // Initial value does not exist

    protected override void UpdateElementData(Scene element)
    {
      // Kept so ButtonAction and OnDespawnElementData can reach the same scene that
      // UpdateElementData received.
      currentScene = element;
      uiSceneIcon.UpdateIcon(element);

      // Caller scenes prefer CallerSceneTitle and other scenes prefer title. Both fall back to the
      // localized key incident.<id>.<id>, so an id of "fire" looks up "incident.fire.fire".
      if (element.IncidentScene.isCallerScene || element.IncidentScene.spawnedByCall)
      {
        if (!string.IsNullOrEmpty(element.IncidentScene.CallerSceneTitle))
        {
          sceneName.text = element.IncidentScene.CallerSceneTitle;
        }
        else
        {
          sceneName.text = LEManager.Get($"incident.{element.IncidentInstance.Type.id}.{element.IncidentInstance.Type.id}");
        }
      }
      else
      {
        if (string.IsNullOrEmpty(element.title))
        {
          sceneName.text = LEManager.Get($"incident.{element.IncidentInstance.Type.id}.{element.IncidentInstance.Type.id}");
        }
        else
        {
          sceneName.text = element.title;
        }
      }

      // Removing before adding leaves exactly one handler, even when UpdateElementData runs again
      // for the same scene.
      element.sceneUpdateSceneIcon -= UpdateIcon;
      element.sceneUpdateSceneIcon += UpdateIcon;
    }

    private void UpdateIcon(Scene scene)
    {
      lastScene = scene;
      uiSceneIcon.UpdateIcon(scene);
    }

    private void UpdateTitle(string title)
    {
      sceneName.text = title;
    }

    /// <summary>
    /// The count is the units of this squad type heading to the scene marker plus those already on
    /// site. For example, 2 medical units en route and 1 on site gives 3.
    /// </summary>
    private void UpdateUnitCount(OnsiteScene onsiteScene, ObjectType type)
    {
      // Unit count Update
      int currentCount = onsiteScene.sceneMarker.unitsOnWay.Count(u => u.Squad.Type == type) + onsiteScene.units.Count(u => u.Squad.Type == type);
      switch (type)
      {
        // Army units are shown in the police badge.
        case ObjectType.POLICE:
        case ObjectType.ARMY:
          ChangeStateAndText(policeUnitCount, currentCount);
          break;
        case ObjectType.MEDICAL:
          ChangeStateAndText(medicUnitsCountText, currentCount);
          break;
        case ObjectType.FIRE:
          ChangeStateAndText(fireUnitsCountText, currentCount);
          break;
        default:
          Debug.LogWarningFormat("IncidentListTag don't handel objectType: {0}", type);
          break;
      }
    }

    private void ChangeStateAndText(TextMeshProUGUI text, int count)
    {
      // At zero the badge's parent object is hidden and its text is left unchanged; any other
      // count is written and then shown.
      if (count == 0)
      {
        text.transform.parent.gameObject.SetActive(false);
      }
      else
      {
        text.text = count.ToString();
        text.transform.parent.gameObject.SetActive(true);
      }
    }

    protected override void ButtonAction()
    {
      currentScene.OnClick();
    }

    protected override void OnSetupElementData()
    {
      // The badges stay hidden until a unit-change event reports a count.
      policeUnitCount.transform.parent.gameObject.SetActive(false);
      medicUnitsCountText.transform.parent.gameObject.SetActive(false);
      fireUnitsCountText.transform.parent.gameObject.SetActive(false);

      Element.Onsite.UnitAtOnSiteChange += UpdateUnitCount;
      Element.unitsOnWayChanged += UpdateUnitCount;
    }

    protected override void OnDespawnElementData()
    {
      // These null checks let the despawn run when no element was set or the scene has no Onsite.
      if (Element != null)
      {
        if (Element.Onsite != null)
        {
          Element.Onsite.UnitAtOnSiteChange -= UpdateUnitCount;
        }

        Element.unitsOnWayChanged -= UpdateUnitCount;
      }

      if (currentScene != null)
      {
        currentScene.sceneUpdateSceneIcon -= UpdateIcon;
      }

      base.OnDespawnElementData();
    }
  }
}
