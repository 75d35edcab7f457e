/*
 * Holds Inspector references to a pop-up panel's three buttons, their labels, the message text,
 * the don't-show-again toggle and the version panel, which PopUpWindow fills and wires after
 * spawning.
 */
#region

using TMPro;

using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PopUpWindowVariables : MonoBehaviour
{
  public Button confirmationButton;
  public Button cancelButton;
  public Button optionalButton;

  public TextMeshProUGUI cancelText;
  public TextMeshProUGUI confirmationText;
  public TextMeshProUGUI optionalButtonText;
  public TextMeshProUGUI text;

  public Toggle dontShowAgainToggle;

  public GameObject VersionPanel;
}
