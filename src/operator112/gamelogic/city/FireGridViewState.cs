/*
 * Lists fire grid view modes, and a struct pairing an owning incident with the position of a scene
 * to add.
 */
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.operator112.gamelogic.city
{
	public enum FireGridViewState {
		HIDE,
		FUEL,
		INIT_ENERGY,
		FIRE,
		EXTINGUISH
	}
    
    struct SceneToAddSpec {
        public Incident owingIncident;
        public Vector3 position;
    }
}
