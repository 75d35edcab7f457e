/*
 * An asset that holds a single float value, set in the inspector.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
  [CreateAssetMenu(fileName = "ScriptableFloat", menuName = "ScriptableObjects/ScriptableFloat")]
  public class ScriptableFloat : ScriptableObject
  {
    public float value;
  }
}
