#region

using System.Linq;

using UnityEngine;

#endregion

public class SelectableBackground : MonoBehaviour
{
  /// <summary>
  /// Integer parameter the highlight animator reads to choose its state.
  /// </summary>
  public static int STATE = Animator.StringToHash("highlightState");

  /// <summary>
  /// Selects the animation state to use, based on the current flags in state.
  /// </summary>
  /// <param name="state">Current state of control. No value indicates no highlight display</param>
  /// <returns>The selected display state from (about) ACTIVE > SELECTED > HOT > NONE</returns>
  public static int GetDisplayState(SelectableBackgroundHighlightState state)
  {
    // return display states in order of specific to generic
    if ((state & SelectableBackgroundHighlightState.Active) > 0)
    {
      return (int)SelectableBackgroundHighlightState.Active;
    }
    if ((state & SelectableBackgroundHighlightState.Selected) > 0)
    {
      return (int)SelectableBackgroundHighlightState.Selected;
    }
    // Priority is Active, Selected, Animated, then Hot; a combined state returns only the highest
    // set flag.
    if ((state & SelectableBackgroundHighlightState.Animated) > 0)
    {
      return (int)SelectableBackgroundHighlightState.Animated;
    }
    if ((state & SelectableBackgroundHighlightState.Hot) > 0)
    {
      return (int)SelectableBackgroundHighlightState.Hot;
    }
    // No flag set yields 0, meaning no highlight.
    return 0;
  }

  public static void SetStateForAnimator(Animator animator, SelectableBackgroundHighlightState state)
  {
    animator.SetInteger(STATE, GetDisplayState(state));
  }
}
