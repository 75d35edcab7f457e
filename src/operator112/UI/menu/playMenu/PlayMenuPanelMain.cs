/*
 * Main page of the play menu: its buttons open sibling panels through playMenu.SetPanel, show
 * options or credits, exit, or continue the last save. Activate idles and centers the globe,
 * blocks the load and continue buttons according to what saves exist, then clears the mod scenario
 * and reloads mods. The static fromContinue records whether play was started through Continue.
 * Continue sets it, each panel-opening button clears it, and other code reads it through
 * FomContinue.
 */
namespace com.drarezo.operator112.UI.menu.playMenu
{
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;
	using utils;
	using gamelogic;
	using common;
	using options;
	using utilities.SceneLoader;
	using utilities.workshop.mods;
	using credits;
	using worldmaker;
	using managers_;
	using utilities;
	using com.drarezo.operator112.credits;

	public class PlayMenuPanelMain : PlayMenuPanel
	{
		#region Fields
		[Header("Buttons")]
		[SerializeField]
		private Button campaignBtn;
		[SerializeField]
		private Button continueBtn;
		[SerializeField]
		private Button freeGameBtn;
		[SerializeField]
		private Button loadBtn;
		[SerializeField]
		private Button optionsBtn;
		[SerializeField]
		private Button creditsBtn;
		[SerializeField]
		private Button extrasBtn;
		[SerializeField]
		private Button scenariosBtn;
		[SerializeField]
		private Button exitButton;
		[SerializeField]
		private OptionsPanel optionsPanel;
		[SerializeField]
		private GameObjectSetActivetveChange continueBackGroundSetActivetveChange;
		[SerializeField]
		private GameObjectSetActivetveChange continueBtnSetActivetveChange;
		[SerializeField]
		private GameObjectSetActivetveChange loadGameBtnSetActivetveChange;

		private LevelData levelData;
		#endregion Fields
		
		#region Methods
		private void Awake()
		{
			
		}

		/// <summary>
		/// This is static, so one value is shared by every instance of the panel.
		/// </summary>
		static bool fromContinue = false;

		public override void Init(PlayMenu playMenu)
		{
			base.Init(playMenu);
			// Any inspector-assigned options panel is replaced by the SceneLoader singleton's
			// panel, so Init needs that singleton to exist.
			optionsPanel = MonoBehaviourSingleton<SceneLoader>.instance.OptionsPanel;
			AssignButtons();
			// levelData is copied from ChosenSave only here, not on each Activate.
			this.levelData = playMenu.ChosenSave;
		}
		
		public override void Activate(PlayMenuPanel openedBy)
		{
			base.Activate(openedBy);

			this.playMenu.Earth.SetIdleState();
			this.playMenu.CenterOnCity();
			this.playMenu.MakeIdle();

			// never Continue
			if ( !GameSaves.HasSave() )
			{
				loadGameBtnSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
				continueBackGroundSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
				continueBtnSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
			}
			else if( string.IsNullOrEmpty( GameSaves.GetLastSavePath() ) )
			{
				continueBackGroundSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
				continueBtnSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
			}

			// The scenario id is cleared before mods reload, each time this page opens.
			ModsLoader.ScenarioId = null;
			ModsLoader.ReloadMods();
		}

		private void AssignButtons()
		{
			ButtonAssignment.Assign(campaignBtn, CampaignBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(freeGameBtn, FreeGameBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(loadBtn, LoadGameBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(optionsBtn, OptionsBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(creditsBtn, CreditsBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(continueBtn, ContinueBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(extrasBtn, ExtrasBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(scenariosBtn, ScenariosBtn, ClickType.NORMAL);
			ButtonAssignment.Assign(exitButton, Exit, ClickType.NORMAL);
		}
		
		private void Exit()
		{
			// Exit prefers the launcher via the SceneLoader and quits the application only when no
			// SceneLoader instance exists.
			if ( MonoBehaviourSingleton<SceneLoader>.instance != null )
			{
				MonoBehaviourSingleton<SceneLoader>.instance.ShowLauncherOnExit();
			}
			else
			{
				Application.Quit();
			}
		}

		public static bool FomContinue { get => fromContinue; set => fromContinue = value; }

		private void ContinueBtn()
		{ 
			fromContinue = true;
			// This loads the last save path with the nearest parent canvas; Activate blocks this
			// button when that path is empty.
			GameSaves.LoadSave(GameSaves.GetLastSavePath(), this.gameObject.GetComponentInParent<Canvas>(), true);
		}

		/// <summary>
		/// ContinueBtnForCheat repeats ContinueBtn but is public.
		/// </summary>
		public void ContinueBtnForCheat()
		{
			fromContinue = true;
			GameSaves.LoadSave(GameSaves.GetLastSavePath(), gameObject.GetComponentInParent<Canvas>(), true);

		}


		private void CampaignBtn()
		{
			fromContinue = false;
			this.playMenu.SetPanel(this.playMenu.Panels.campaignPanel, this);
		}

		private void FreeGameBtn()
		{
			fromContinue = false;
			this.playMenu.SetPanel(this.playMenu.Panels.searchPanel, this);
		}

		private void LoadGameBtn()
		{
			fromContinue = false;
			this.playMenu.SetPanel(this.playMenu.Panels.loadGamePanel, this);
		}

		private void ScenariosBtn()
		{
			fromContinue = false;
			this.playMenu.SetPanel(this.playMenu.Panels.scenariosPanel, this);
		}

		/// <summary>
		/// Options and credits leave fromContinue unchanged, unlike the panel-opening buttons.
		/// </summary>
		private void OptionsBtn()
		{
			optionsPanel.Activate();
		}

		private void CreditsBtn()
		{
			MonoBehaviourSingleton<CreditsManager>.instance.ShowCredits(true);
		}
		private void ExtrasBtn()
		{
			fromContinue = false;
			this.playMenu.SetPanel(this.playMenu.Panels.extrasPanel, this);
		}

		#endregion Methods
	}
	
}
