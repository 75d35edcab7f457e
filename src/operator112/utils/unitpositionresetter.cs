/*
 * A component with one method that asks the GameManager singleton to reset squad positions.
 */
namespace com.drarezo.operator112.utils {
using com.drarezo.operator112.managers;

using UnityEngine;

public class UnitPositionResetter : MonoBehaviour {
  public void ResetUnitPositions() {
    MonoBehaviourSingleton<GameManager>.instance.ResetSquadPositions();
  }
}
}
