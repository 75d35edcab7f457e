/*
 * Defaults for the gunfight event: optional call scheduling, a call id, and a nested table of
 * weapon weights.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class GunfightEventConfig
    {
        public bool useCallScheduling;

        public string callId = "c_op_gunfight";

        public GunfightWeaponProbabilityConfig gunfightWeaponProbabilityConfig = new GunfightWeaponProbabilityConfig();
    }

    [Serializable]
    public class GunfightWeaponProbabilityConfig
    {
        /// <summary>
        /// The weights fall into three prefixed groups, and by default each group sums to 1.0:
        /// 0.1+0.2+0.1+0.6, then 0.8+0.1+0.1, then 0.4+0.4+0.2.
        /// </summary>
        public float firearmsand_e_tonfa = 0.1f;
        public float firearmsand_e_knife = 0.2f;
        public float firearmsand_e_baseball = 0.1f;
        public float firearmsand_e_fist = 0.6f;

        public float firearmsguns_e_pistol = 0.8f;
        public float firearmsguns_e_taser = 0.1f;
        public float firearmsguns_e_knife = 0.1f;

        public float machineguns_e_shotgun = 0.4f;
        public float machineguns_e_rifle = 0.4f;
        public float machineguns_e_pistol = 0.2f;
    }
}
