/*
 * Declares a singleton with no members of its own; all its behaviour comes from
 * MonoBehaviourSingleton.
 */
using com.drarezo.operator112.managers;

using UnityEngine;

namespace com.drarezo.utilities
{
    public class CoroutineRunner : MonoBehaviourSingleton<CoroutineRunner>
    {
        // nothing here
    }
}
