using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    ///  
    /// Helper class to keep track of Unity objects during scene saving/loading
    /// 
    /// This class should be placed on a GameObject in your scene. During scene saving the GUID
    /// will be serialized along with the rest of the scene and then when loading, a lookup table is built using the GUIDs to find back references to this class.
    ///
    /// You can programmatically get a reference to this class by calling
    /// \code
    ///     GameObject go = GameObject.Find("RootGameObject");
    ///         UnityReferenceHelper helper = go.GetComponent<UnityReferenceHelper>();
    ///         // Now you can call helper.GetGUID() to get a Unity GUID
    /// \endcode
    /// </summary>
    [ExecuteInEditMode]
    [HelpURL("http://arongranberg.com/astar/docs/class_pathfinding_1_1_unity_reference_helper.php")]
    public class UnityReferenceHelper : MonoBehaviour
    {
        /// <summary>Serialized hash of the GUID</summary>
        [HideInInspector]
        [SerializeField]
        private string guid;

        public string GetGUID()
        {
            return guid;
        }

        /// <summary>
        /// Awake runs this check every time the component loads, in the editor too because of
        /// ExecuteInEditMode, so each helper has a GUID before anything looks it up.
        /// </summary>
        public void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            // An empty GUID means the component has not been given one yet.
            if (string.IsNullOrEmpty(this.guid))
            {
                guid = Pathfinding.Util.Guid.NewGuid().ToString();
                Debug.Log("Created new GUID - " + guid);
            }
            else
            {
                // Searching for other UnityReferenceHelpers in the scene
                UnityReferenceHelper[] helpers = FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[];

                // Loop through them
                foreach (UnityReferenceHelper helper in helpers)
                {
                    // A copied GameObject carries the same serialized GUID. Only the helper
                    // running this check takes a new value, which leaves the other one's GUID as
                    // it was. One match is enough, so the loop stops there.
                    if (helper != this && guid == helper.guid)
                    {
                        // This is a duplicate, generate a new one
                        guid = Pathfinding.Util.Guid.NewGuid().ToString();
                        Debug.Log("Created new GUID - " + guid);
                        break;
                    }
                }
            }
        }
    }
}
