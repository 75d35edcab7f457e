/*
 * Forwards report ids to an IncidentScene's AddAarReport and ignores each Add when it was built
 * with a null scene.
 */
namespace com.drarezo.operator112.gamelogic.incidents
{
	public class AarProxy
	{
		private IncidentScene scene;

		private AarProxy(IncidentScene scene)
		{
			this.scene = scene;
		}

		public static AarProxy ForScene(IncidentScene scene)
		{
			return new AarProxy(scene);
		}

		public void Add(string id)
		{
			if (scene != null)
			{
				scene.AddAarReport(id);
			}
		}
	}
}
