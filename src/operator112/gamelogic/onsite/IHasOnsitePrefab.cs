/*
 * An object with an on-site GameObject that can be despawned, reset, and pooled under a name.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite {
    public interface IHasOnsitePrefab {
        GameObject GO {
            get;
        }

        void DespawnFromOnSite();
        void ClearState();
        string GetNameForPool();
    }
}
