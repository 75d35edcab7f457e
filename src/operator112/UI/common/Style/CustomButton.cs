/*
 * Subclasses Unity's Button without adding or overriding anything.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common.Style
{
    public class CustomButton : Button
    {
    }
}
