using System;
using UnityEngine;

namespace com.drarezo.worldmaker.rendering
{
    /// <summary>
    /// Proxy for clickable buildings.
    /// Common semantic:
    /// - since the game object has a collider you should always <see cref="Deactivate"/> it. Just use <see cref="GetPosition"/> is the object is deactivated
    /// </summary>
    public class BuildingGameObjectProxy : IGameObjectProxy
    {
        /// <summary>
        /// The builder is called only once. If it returns null, construction is not tried again and
        /// the proxy stays empty.
        /// </summary>
        private Func<GameObject> buildingBuilder;
        private GameObject building;
        private Vector3 pos;
        private bool attemptedConstruction;

        public BuildingGameObjectProxy(Func<GameObject> buildingBuilder, Vector3 pos)
        {
            this.buildingBuilder = buildingBuilder;
            this.pos = pos;
        }

        /// <summary>
        /// Only LodSentinel.Show reads and writes this, to decide whether to wait a frame after the
        /// first activation.
        /// </summary>
        public bool IsSpawned { get; set; }

        public void Activate()
        {
            if (building == null && !attemptedConstruction)
            {
                building = buildingBuilder();
                attemptedConstruction = true;
            }
            if (building != null)
            {
                building.SetActive(true);
            }
        }

        public void Deactivate()
        {
            // Does nothing before the first Activate, or when construction gave no object.
            if (building == null)
            {
                return;
            }
            building.SetActive(false);
        }

        /// <summary>
        /// The position is fixed when the proxy is created, so it can be read without building the
        /// object.
        /// </summary>
        public Vector3 GetPosition()
        {
            return pos;
        }

        public GameObject GetGameObject()
        {
            return building;
        }
    }
}
