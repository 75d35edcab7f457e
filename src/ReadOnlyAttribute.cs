/*
 * Marker attribute with no members, applied to RadioMessage's serialized editor fields.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
          
}
