/*
 * A horde that takes integer damage, exposes its fight-scene config and position, and reports an
 * approximate count.
 */
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.horde {
    public interface IHord {
		void DealDamageToHorde(int dmg);
        HordeFightScene GetConfig();
        Vector3 GetPosition();

        bool DealDmgOnEndScene();
		int GetApproxCount();
	}
}
