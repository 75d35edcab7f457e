/*
 * Base for globe behaviours run by MenuEarth: Tick runs every frame while the state is current,
 * and enter and exit hooks are optional.
 */
namespace com.drarezo.operator112.UI.menu.earth
{
	public abstract class EarthState
	{
		protected MenuEarth earth;

		public abstract void Tick();

		public EarthState(MenuEarth earth)
		{
			this.earth = earth;
		}

		public virtual void OnStateEnter()
		{
		}

		public virtual void OnStateExit()
		{
		}
	}
}
