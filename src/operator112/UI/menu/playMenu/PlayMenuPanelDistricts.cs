/*
 * Drives the district-selection step of the play menu in two modes: with no chosen scenario it
 * shows the districts view, otherwise the scenario view. Init hands each view its confirm callback
 * and wires the scenario back button. Activate picks the view, and Deactivate resets both views
 * and clears the campaign flag and chosen scenario. Both start paths copy the selected district
 * bounds plus climate, coordinates, incidents and the fake flag from playMenu.ChosenArea into a
 * new DistrictsData. The free-play path passes it to the difficulty window, while the scenario
 * path starts the game directly.
 */
namespace com.drarezo.operator112.UI.menu.playMenu
{
	using UI.common;
	using UI.menu.districtsView;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;
	using utils;
	using webservices;
	using UnityEngine.SceneManagement;
	using System.Linq;
	using System;
	using LocalizationEditor;
	using com.drarezo.operator112.gameStates.startGame;
	using com.drarezo.operator112.managers_;
	using com.drarezo.operator112.gameStates;
	using com.drarezo.operator112.updates;

	public class PlayMenuPanelDistricts : PlayMenuPanel
	{
		#region Fields
		[SerializeField]
		private LevelDificultyWindow levelDificultyWindow;
		/// <summary>
		/// Set in Activate only on the districts path, and read by CheckLastDutyAndStart to decide
		/// whether the last-duty warning may appear.
		/// </summary>
		private bool isCampaing;

		private DistrictsViewPanel districtsView;
		
		[SerializeField]
		private GameObject districtPanel;
		
		[SerializeField]
		private DistrictsViewScenarioPanel scenarioView;
		
		[SerializeField]
		private Button scenarioBack;
		#endregion Fields
		
		#region Methods
		public override void Init(PlayMenu playMenu)
		{
			base.Init(playMenu);
			districtsView = GetComponentInChildren<DistrictsViewPanel>();
			// The districts view calls CheckLastDutyAndStart when the player confirms districts;
			// the scenario view calls StartScenario.
			districtsView.Init(CheckLastDutyAndStart);
			scenarioView.Init(StartScenario);
			ButtonAssignment.Assign(scenarioBack, Back, ClickType.NORMAL);
		}
		
		public override void Activate(PlayMenuPanel openedBy)
		{
			base.Activate(openedBy);
			
			if ( playMenu.ChosenScenario == null )
			{
				isCampaing = this.playMenu.CampaignPlay;
				districtsView.Activate(isCampaing, playMenu.ChosenArea);
			}
			else
			{
				scenarioView.Activate(playMenu.ChosenScenario);
			}
		}
		
		public override void Deactivate()
		{
			base.Deactivate();
			districtsView.Deactivate();
			scenarioView.Deactivate();
			// Clearing these means the next Activate shows the districts view, in free-play mode,
			// unless the opening panel sets them again first.
			playMenu.CampaignPlay = false;
			playMenu.ChosenScenario = null;
		}
		
		private void CheckLastDutyAndStart()
		{
			CustomizeGameWindow customizeGameWindow = GetComponentInChildren<CustomizeGameWindow>();
			// The warning only appears outside campaign play, and only when a CustomizeGameWindow
			// child exists and reports last duty enabled. Its confirm callback runs the same two
			// steps as the else branch.
			if ( !isCampaing && customizeGameWindow != null && customizeGameWindow.IsLastDutyEnabled() )
			{
				PopUpWindow.CreatePopUpWindow(MonoBehaviourSingleton<com.drarezo.utilities.SceneLoader.SceneLoader>.instance.SceneLoaderCanvas, LEManager.Get("text.descriptions.startLastDutyWarning"), () => 
				{ 
					StartGame();
					districtsView.TabToggleWhenChoseDifficulty(false);
				} , null, null, "Yes", "No");
			}
			else
			{
				StartGame();
				districtsView.TabToggleWhenChoseDifficulty(false);
			}
			                                                             
		}
		
		private void StartGame()
		{
			// With an empty selection the difficulty window is not shown, but the caller still
			// toggles the tab afterwards.
			if ( districtsView.ChosenDistricts.Count < 1 )
			{
				Debug.LogWarning("Cannot start game - there are 0 districts chosen");
				return;
			}
			
			DistrictBounds[] districtBounds = districtsView.ChosenDistricts.Select(a => a.DistrictsData).ToArray();

			// A district whose DistrictsData is null is only logged, and the array still goes into
			// the result with the null entries in it.
			if ( districtBounds != null )
			{
				bool isAnyNull = false;
				foreach ( DistrictBounds itm in districtBounds )
				{
					if ( itm == null )
					{
						isAnyNull = true;
						break;
					}
				}

				if ( isAnyNull )
				{
					Debug.LogError("this is error why DistrictBounds is null PlayMenuPanelDistricts !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				}
			}

			// The name comes from the districts view's city name, whereas StartScenario uses the
			// scenario title.
			var result = new DistrictsData
			{
				areas = districtBounds,
				climate = playMenu.ChosenArea.climate,
				lat = playMenu.ChosenArea.lat,
				lon = playMenu.ChosenArea.lon,
				countryIncidents = playMenu.ChosenArea.countryIncidents,
				fake = playMenu.ChosenArea.fake,
				name = districtsView.CityName
			};
			
			levelDificultyWindow.Show(result);
		}

		private void StartScenario()
		{
			// This is the same empty-selection guard, but this path has no null-bounds check and
			// no difficulty window: the result goes straight to playMenu.StartGame.
			if ( scenarioView.ChosenDistricts.Count < 1 )
			{
				Debug.LogWarning("Cannot start game - there are 0 districts chosen");
				return;
			}
			DistrictBounds[] districtBounds = scenarioView.ChosenDistricts.Select(a => a.DistrictsData).ToArray();
			var result = new DistrictsData
			{
				areas = districtBounds,
				climate = playMenu.ChosenArea.climate,
				lat = playMenu.ChosenArea.lat,
				lon = playMenu.ChosenArea.lon,
				countryIncidents = playMenu.ChosenArea.countryIncidents,
				fake = playMenu.ChosenArea.fake,
				name = scenarioView.Title
			};

			playMenu.StartGame(result);
		}

		#endregion Methods
	}
	
}
