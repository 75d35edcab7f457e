/*
 * Earth state whose Tick does nothing, so the globe holds still while it is current.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.earth
{
	public class DoNothingState : EarthState
	{
		public DoNothingState(MenuEarth earth)
			: base(earth)
		{
		}

		public override void Tick()
		{
		}
	}
}
