/*
 * Bit flags, so tags combine; for example, Night | Rain is 2 + 16 = 18.
 */
using System;

namespace com.drarezo.operator112.gamelogic.incidents {
	[Flags]
	public enum IncidentTagType {
		None = 0,
		Day = 1 << 0,
		Night = 1 << 1,
		Hot = 1 << 2,
		Cold = 1 << 3,
		Rain = 1 << 4,
		Snow = 1 << 5,
		Wind = 1 << 6
	}
}
