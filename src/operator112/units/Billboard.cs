/*
 * Turns the object to match the game camera's rotation when it is enabled. While enabled, the
 * object is listed in the prefabs database's listBilboard.
 */
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class Billboard : MonoBehaviour
    {
        private void OnEnable()
        {
            // The rotation is copied only once per enable. It is skipped when no CameraManager
            // exists.
            if (MonoBehaviourSingleton<CameraManager>.instance != null)
            {
                base.transform.rotation = MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Cam.transform.rotation;
            }
            MonoBehaviourSingleton<PrefabsDatabase>.instance.listBilboard.Add(this);
        }

        private void OnDisable()
        {
            // Removal is skipped when the database instance is null.
            if (MonoBehaviourSingleton<PrefabsDatabase>.instance != null)
            {
                MonoBehaviourSingleton<PrefabsDatabase>.instance.listBilboard.Remove(this);
            }
        }
    }
}
