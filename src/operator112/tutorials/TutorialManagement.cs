/*
 * Walks the player through building a new squad. The steps run strictly in order: confirm start,
 * add an empty squad, look at it and the shop, assign the first reserve vehicle, recruit the first
 * member, then review the squad and its name field. Each step yields until the highlighted element
 * is handled. TaskStarted first seeds a vehicle and a member of the chosen squad type when the
 * reserves are empty, so the assignment steps have something to pick. createdSquadPanel is
 * captured while creating the squad and reused when finishing the edit.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials {
	public class TutorialManagement : GenericTutorial {
	 
		[SerializeField] private RectTransform squadsPanel;
		[SerializeField] private RectTransform shopsPanel;
		[SerializeField] private Transform vehicleReserve;
		[SerializeField] private Transform memberRecruitment;
		[SerializeField] private Button newSquadButton;

		private RectTransform createdSquadPanel;
		/// <summary>
		/// Drives both seeding helpers: it picks which TeamMember subclass is created and which
		/// vehicle type is looked up in the game content.
		/// </summary>
		private readonly gamelogic.ManagementObject.ObjectType newSquadType = 
			gamelogic.ManagementObject.ObjectType.POLICE;
		
		public override string Id => "TutorialManager.TUTORIAL_MANAGEMENT";

		public override IEnumerator Execute() {
			yield return ManagementBeginning();
			yield return CreateNewSquad();
			yield return AssignVehicle();
			yield return AssignMember();
			yield return FinishTeamEdit();
		}

		private IEnumerator ManagementBeginning() {
			yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.RIGHT);
		}

		private IEnumerator CreateNewSquad() {
			TutorialManager.instance.SetTutorialOption("add_emptySquad", this, TutorialPanelScreenPositions.MIDDLE);
			yield return new FocusOnRect(newSquadButton, FocusOnRect.FocusType.RECT);
			
			// Treats the last child of the squads panel as the squad just added. This relies on
			// the preceding focus on the new-squad button having completed, which created that
			// child.
			createdSquadPanel = squadsPanel.GetChild(squadsPanel.childCount - 1).
				GetComponent<RectTransform>();
			TutorialManager.instance.SetTutorialOption("newSquad", this, TutorialPanelScreenPositions.RIGHT);
			yield return new FocusOnRect(createdSquadPanel, FocusOnRect.FocusType.RECT, true, null, null);
			
			TutorialManager.instance.SetTutorialOption("shop", this, TutorialPanelScreenPositions.LEFT);
			yield return new FocusOnRect(shopsPanel, FocusOnRect.FocusType.RECT, true, null, null);
		}

		private IEnumerator AssignVehicle() {
			// Uses the first clickable element in the reserve, which TaskStarted ensured is not
			// empty.
			var vehicle = TutorialManager.GetFirstClickableElement(vehicleReserve);
			TutorialManager.instance.SetTutorialOption("vehicle_label", this, TutorialPanelScreenPositions.LEFT);
			yield return new FocusOnRect(vehicle, FocusOnRect.FocusType.RECT, true, null, null);
			TutorialManager.instance.SetTutorialOption("assign_vehicle", this, TutorialPanelScreenPositions.LEFT);
			// The label itself is shown first for reading; this second focus targets its button,
			// which performs the assignment.
			yield return new FocusOnRect(vehicle.GetComponent<NewVehicleLabel>().button, FocusOnRect.FocusType.RECT);
		}

		private IEnumerator AssignMember() {
			var member = TutorialManager.GetFirstClickableElement(memberRecruitment);
			TutorialManager.instance.SetTutorialOption("newMember", this, TutorialPanelScreenPositions.LEFT);
			yield return new FocusOnRect(member, FocusOnRect.FocusType.RECT, true, null, null);
			TutorialManager.instance.SetTutorialOption("assign_Member", this, TutorialPanelScreenPositions.LEFT);
			yield return new FocusOnRect(member.GetComponent<TeamMemberLabel>().button, FocusOnRect.FocusType.RECT);
		}

		private IEnumerator FinishTeamEdit() {
			TutorialManager.instance.SetTutorialOption("teamReady", this, TutorialPanelScreenPositions.MIDDLE);
			yield return new FocusOnRect(createdSquadPanel, FocusOnRect.FocusType.RECT, true, null, null);
			TutorialManager.instance.SetTutorialOption("teamName", this, TutorialPanelScreenPositions.RIGHT);
			// Highlights the name input of the same squad label captured in CreateNewSquad.
			yield return new FocusOnRect(createdSquadPanel.GetComponent<NewSquadLabel>().nameInput.GetComponent
			<RectTransform>(), FocusOnRect.FocusType.RECT, true, null, null);
		}
		
		public override void Abort() {
		}

		public override void TaskEnded() {
		}

		public override void TaskStarted() {
			base.TaskStarted();
		    // Vehicle seeding runs before member seeding, and each only acts when its reserve list
		    // is empty.
		    CheckVehicleFromGarage();
			AddMemberToReserve();
		}

		private void AddMemberToReserve() {
			// Seeds only when no reserve members exist, and refreshes the team member shop after
			// adding, so the recruitment list reflects the new member.
			if (GameManager.instance.levelData.ReserveMembers.Count == 0) {
				TeamMember newMember = null;
				switch (newSquadType) {
					case gamelogic.ManagementObject.ObjectType.POLICE:
						newMember = new Policeman();
						break;
					case gamelogic.ManagementObject.ObjectType.MEDICAL:
						newMember = new Medic();
						break;
					case gamelogic.ManagementObject.ObjectType.FIRE:
						newMember = new Fireman();
						break;
				}

				// Initialised from a default builder with no settings applied.
				newMember.InitNew(new gamelogic.people.PersonDetails.Builder());
				GameManager.instance.levelData.members.Add(newMember);
				gamelogic.LevelDataHelper.PopulateTeamMemberShop();
			}
		}

	    private void CheckVehicleFromGarage()
	    {
		   // Adds one instance of the first game-content vehicle whose Type matches the squad
		   // type, and only when the vehicle reserve is empty.
		   if (GameManager.instance.levelData.ReserveVehicles.Count == 0) {
		        var vehiclesInShop = gamelogic.content.GameContent.instance.GetAllVehicles();
		        var vehicleType = vehiclesInShop.Find(
			        vehicle => vehicle.Type == newSquadType);
		        GameManager.instance.levelData.vehicles.Add(
			        new gamelogic.VehicleInstance(vehicleType.Id));
		    }
	    }
		
		/// <summary>
		/// Every serialized reference the steps highlight is validated.
		/// </summary>
		public override void CheckAssertions() {
			CheckObject(squadsPanel);
			CheckObject(shopsPanel);
			CheckObject(vehicleReserve);
			CheckObject(memberRecruitment);
			CheckObject(newSquadButton);
		}
	}
}
