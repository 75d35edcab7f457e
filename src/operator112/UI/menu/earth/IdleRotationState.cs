/*
 * Spins the globe's longitude by one degree per second of frame time.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.earth
{
	public class IdleRotationState : EarthState
	{
		public IdleRotationState(MenuEarth earth)
			: base(earth)
		{
		}

		public override void Tick()
		{
			earth.Rotate(Time.deltaTime);
		}
	}
}
