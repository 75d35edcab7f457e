/*
 * Game state for being on duty: on entry it runs the base entry, turns off the menu camera and has
 * GameManager start duty, passing false.
 */
namespace com.drarezo.operator112.gameStates
{
    using com.drarezo.operator112.managers;

    public class DutyState : GameState
    {
        

        public DutyState()
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter(); 
			MonoBehaviourSingleton<CameraManager>.instance.MenuCamera.gameObject.SetActive(false);
            MonoBehaviourSingleton<GameManager>.instance.StartDuty(false);
        }
    }
}
