using UnityEngine;

namespace com.drarezo.worldmaker.rendering
{
    /// <summary>
    /// Proxy for clickable buildings.
    /// Common semantic:
    /// - since the game object has a collider you should always <see cref="Deactivate"/> it. Just use <see cref="IGameObjectProxy.GetPosition"/> is the object is deactivated
    /// </summary>
    public class SimpleGameObjectProxy : IGameObjectProxy
    {
        /// <summary>
        /// Wraps an object that already exists. Activate and Deactivate switch it directly, and the
        /// position is read live from its transform.
        /// </summary>
        private GameObject gameObject;

        public SimpleGameObjectProxy(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public bool IsSpawned { get; set; }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetPosition()
        {
            // This reads the transform, so the wrapped object must still exist even while it is
            // inactive.
            return gameObject.transform.position;
        }
    }
}
