/*
 * Links an object to a Unit through the public Owner field.
 */
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class IncidentStopper : MonoBehaviour
    {
        public Unit Owner;
    }
}
