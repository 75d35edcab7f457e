/*
 * Declares an empty MonoBehaviour; being attached to a GameObject is all it adds.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.common.Style
{
	public class ButtonStyleIgnore : MonoBehaviour
	{
    }
}
