/*
 * Builds a modal pop-up from the PopUpPanel prefab under a given canvas and fills its message and
 * button labels. Each button is wired so the caller's action runs and the window then closes. All
 * state lives in static fields shared by every caller. Hide despawns the panel and pops a stack of
 * creation traces kept for diagnosing unmatched Hide calls.
 */
using System;
using System.Collections.Generic;

using com.drarezo.operator112.utils;
using com.drarezo.utilities;

using LocalizationEditor;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

/// <summary>
/// One shared pop-up at a time: a second Create hides and despawns the previous panel before
/// showing the new one.
/// </summary>
public static class PopUpWindow
{
  private static bool isPopUpWindowActive = false;
  /// <summary>
  /// Each creation pushes its call stack and each successful Hide pops the newest, so a Hide with
  /// nothing open can log who opened earlier windows.
  /// </summary>
  private static List<string> listCreateBy = new List<string>();

  private static GameObject popUpWindowPanel;
  private static PopUpWindowVariables popUpWindowVariables;

  private static bool toggleVariable;

  public static bool IsPopUpWindowActive
  {
    get
    {
      // Both the panel reference and the flag must hold, since Hide clears the flag but leaves the
      // panel reference set.
      return popUpWindowPanel != null && isPopUpWindowActive;
    }
  }

  public static void CreatePopUpWindow(Canvas canvas, string text, UnityAction confirmationEvent,
                                       UnityAction cancelEvent = null, UnityAction optionalEvent = null,
                                       string confirmationText = "Yes", string cancelText = "No",
                                       string optionalButtonText = "", bool showVersion = false)
  {
    Debug.Log("CreatePopUpWindow");
    if (IsPopUpWindowActive)
    {
      Hide();
    }
    // A failure to read the stack trace is only logged, so creation proceeds either way.
    try
    {
      listCreateBy.Add(Environment.StackTrace);
    }
    catch
    {
      Debug.LogError("PopUpWindow CreatePopUpWindow try Catch createBy = Environment.StackTrace;");
    }

    isPopUpWindowActive = true;
    popUpWindowPanel = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("PopUpPanel");
    // Parenting with worldPositionStays false keeps the prefab's local layout under the target
    // canvas.
    popUpWindowPanel.transform.SetParent(canvas.transform, false);
    popUpWindowVariables = popUpWindowPanel.GetComponent<PopUpWindowVariables>();

    if (popUpWindowVariables.VersionPanel != null)
    {
      popUpWindowVariables.VersionPanel.gameObject.SetActive(showVersion);
    }

    // Only the literal defaults are localized: "Yes" becomes the text.descriptions.Yes entry,
    // while any other caller text is shown unchanged.
    if (confirmationText == "Yes")
    {
      confirmationText = LEManager.Get("text.descriptions.Yes");
    }
    popUpWindowVariables.confirmationText.text = confirmationText;

    // Change text for cancel button, hide if empty
    if (string.IsNullOrEmpty(cancelText))
    {
      popUpWindowVariables.cancelButton.gameObject.SetActive(false);
    }
    else
    {
      if (cancelText == "No")
      {
        cancelText = LEManager.Get("text.descriptions.No");
      }
      popUpWindowVariables.cancelText.text = cancelText;
      popUpWindowVariables.cancelButton.gameObject.SetActive(true);
    }
    popUpWindowVariables.text.text = text;

    // A null or empty label, which is the default, hides the optional button.
    if (string.IsNullOrEmpty(optionalButtonText))
    {
      popUpWindowVariables.optionalButton.gameObject.SetActive(false);
    }
    else
    {
      popUpWindowVariables.optionalButtonText.text = optionalButtonText;
      popUpWindowVariables.optionalButton.gameObject.SetActive(true);
    }

    AssignButtons(confirmationEvent, cancelEvent, optionalEvent);
  }

  public static void ShowToggle()
  {
    if (popUpWindowVariables == null)
    {
      return;
    }

    popUpWindowVariables.dontShowAgainToggle.gameObject.transform.parent.gameObject.SetActive(true);
    // isOn is set before the listener is added, so restoring the state does not trigger a config
    // save.
    popUpWindowVariables.dontShowAgainToggle.isOn = toggleVariable;
    popUpWindowVariables.dontShowAgainToggle.onValueChanged.AddListener(delegate
    {
      ToggleValueChanged();
    });
  }

  private static void ToggleValueChanged()
  {
    // Each change is written to the player config and saved at once.
    Singleton<com.drarezo.operator112.util.Config>.instance.playerConfig.options.gameplay.dontShowSuggestedCityPopUp = popUpWindowVariables.dontShowAgainToggle.isOn;
    Singleton<com.drarezo.operator112.util.Config>.instance.SavePlayerConfig();
  }

  private static void AssignButtons(UnityAction confirmationEvent, UnityAction cancelEvent,
                                    UnityAction optionalButtonEvent)
  {
    // Appending to a null action yields just the close handler, so a button with no caller action
    // still closes the window. Otherwise the caller's action runs first, then Hide.
    cancelEvent += delegate
    {
      CancelBtn();
    };
    confirmationEvent += delegate
    {
      CancelBtn();
    };
    optionalButtonEvent += delegate
    {
      CancelBtn();
    };

    ButtonAssignment.Assign(popUpWindowVariables.confirmationButton, confirmationEvent, ClickType.NORMAL);
    ButtonAssignment.Assign(popUpWindowVariables.cancelButton, cancelEvent, ClickType.NORMAL);
    ButtonAssignment.Assign(popUpWindowVariables.optionalButton, optionalButtonEvent, ClickType.NORMAL);
  }

  private static void CancelBtn()
  {
    Hide();
  }

  public static void Hide()
  {
    // When nothing is open, every recorded creation trace is logged as an error instead.
    if (isPopUpWindowActive)
    {
      // Removes the listener added by ShowToggle so it does not outlive this window.
      popUpWindowVariables.dontShowAgainToggle.onValueChanged.RemoveAllListeners();
      isPopUpWindowActive = false;
      PrefabsDatabase.Despawn(popUpWindowPanel);
      try
      {
        if (listCreateBy.Count > 0)
        {
          listCreateBy.RemoveAt(listCreateBy.Count - 1);
        }
      }
      catch
      {
        Debug.LogError("PopUpWindow Hide try Catch createBy = Environment.StackTrace;");
      }
    }
    else
    {
      foreach (var e in listCreateBy)
      {
        Debug.LogError("element listCreateBy=" + e);
      }
    }
  }
}
