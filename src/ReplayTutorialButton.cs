/*
 * On Start, wires the serialized button so each click asks the TutorialManager singleton to start
 * the tutorial named by the serialized TutorialToRun string.
 */
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.utils;

using UnityEngine;

public class ReplayTutorialButton : MonoBehaviour
{
  [SerializeField]
  private UnityEngine.UI.Button button;
  [SerializeField]
  private string TutorialToRun;

  private void Start()
  {
    ButtonAssignment.Assign(button, ReplayTutorial, ClickType.NORMAL);
  }

  private void ReplayTutorial()
  {
    MonoBehaviourSingleton<TutorialManager>.instance.StartTutorialFromConsole(TutorialToRun);
  }
}
