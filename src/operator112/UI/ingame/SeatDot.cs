/*
 * A seat indicator that shows a seat as filled or empty by enabling or disabling the fill Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
  public class SeatDot : MonoBehaviour
  {
    [SerializeField] private Image fill;

    public void ShowFill()
    {
      fill.enabled = true;
    }

    public void HideFill()
    {
      fill.enabled = false;
    }
  }
}
