using System;

/// <summary>
/// Highlight flags of a selectable background. The animator shows one of Active, Selected,
/// Animated and Hot; the label states are the same flags under the names the labels use.
/// </summary>
[Flags]
public enum SelectableBackgroundHighlightState
{
  NONE = 0,
  Hot = 1,
  Selected = 2,
  Active = 4,
  Animated = 8,
  MOUSEOVER = Hot,
  SELECTED = Selected,
  DRAGGED = Active,
  WARNING = Animated
}
