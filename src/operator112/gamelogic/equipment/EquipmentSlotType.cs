/*
 * Equipment slots; NONE comes last, so its value is 5 and an unset field reads as HEAD.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.equipment {
    public enum EquipmentSlotType {
        HEAD,
        CHEST,
        WEAPON_RANGE,
        WEAPON_MALE,
        TOOL,
        NONE
    }
}
