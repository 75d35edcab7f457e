/*
 * Declares an empty component with no fields or behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common{
    public class NotAddStatickTranslate:MonoBehaviour {
  }
}
