/*
 * Serializable hint kinds for incidents. No values are set, so members take 0 to 19 in declaration
 * order, and inserting or reordering members shifts the numbers of the ones after them.
 */
using System;

namespace com.drarezo.operator112.gamelogic.incidents
{
	[System.Serializable]
    public enum HintType
    {
        ARMED,
        ARREST,
        BIG_FIRE,
        BIG_TECH,
        BOMB,
        CHASE,
        DEAD,
        DOCTOR,
        FIRE,
        FIRE_UNIT,
        LADDER,
        MEDIC,
        POLICE,
        ROAD_BLOCK,
        SEARCH,
        TECH,
        URGENT,
        SNOW_TECH,
        INFECTED,
        SUSPECT_ESCAPE

    }
}
