/*
 * Unit status values, plus ImmobilizedBy flags that combine; for example, WEATHER | FLOOD is 1 + 4
 * = 5.
 */
using System;

namespace com.drarezo.operator112.units.unitStates {
	public enum UnitStatusType {
        IDLE,
        CHASING,
		GOING,
        GOING_TO_INCIDENT,
        GOING_TO_BASE,
        SOLVING_INCIDENT,
        INACTIVE,
        IMMOBILIZED,
		FIGHTING,
		PATROLLING,
		DEAD,
		DEPLOYED
    }

	[Flags]
	public enum ImmobilizedBy {
		NONE = 0,
		WEATHER = 1 << 0,
		INCIDENT = 1 << 1,
		FLOOD = 1 << 2,
	}
}
