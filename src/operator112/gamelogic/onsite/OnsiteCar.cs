/*
 * Shows a squad's vehicle at an incident scene: seat sprites for its team members, optional
 * vehicle models per seat, transport seat markers, a water level callback and a tooltip. SetSquad
 * wires it to a squad, subscribes to the squad's transport-seat, water and member-removal events,
 * and builds the seat map, exit offsets and water value. Those handlers are removed again when the
 * component is disabled or destroyed. Other code asks where a member sits or gets out through
 * TeamMemberCarPos and TeamMemberExitPos, and shows or hides seat sprites as members leave or
 * enter.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LocalizationEditor;
using System;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TaskExecuter), typeof(TooltipTrigger))]
    public class OnsiteCar : Updatable, IHasTaskExecuter, IOnsiteViewObject
    {
        TaskExecuter taskExecuter;

        UpdateCategory updateCategory = UpdateCategory.ONSITE_UNITS;
        private com.drarezo.operator112.gamelogic.squads.Squad squad;

        /// <summary>
        /// Maps each seated team member to the seat sprite that marks them. SetTeamMembersSeats
        /// rebuilds it from scratch, and every per-member lookup in this class depends on it.
        /// </summary>
        private Dictionary<TeamMember, SpriteRenderer> seatsAssignment = new Dictionary<TeamMember, SpriteRenderer>();
        /// <summary>
        /// Exit offsets are keyed by seat GameObject rather than by member, so they stay valid when
        /// members are reassigned to seats. EvaluateExitPositions fills it for seats 0 to 3 only.
        /// </summary>
        private Dictionary<GameObject, Vector3> seatsExitPos = new Dictionary<GameObject, Vector3>();

        private SquadObject squadObject = null;
        private TooltipTrigger tooltipTrigger;

        public Sprite vehicleBackground;

        public UnitColors unitColors;

        /// <summary>
        /// Index 0 is the driver's seat and the template copied when there are more members than
        /// seats. The list grows and keeps those copies across later rebuilds.
        /// </summary>
        [SerializeField] private List<SpriteRenderer> teamMemberSeats;
		[SerializeField] private List<GameObject> transportSeats;
		/// <summary>
		/// Optional vehicle objects matched to seats by index: vehicles[i] is shown when seat i is
		/// taken.
		/// </summary>
		[SerializeField] private List<GameObject> vehicles;

		/// <summary>
		/// Receives the water level as a fraction of capacity. It starts as a no-op so UpdateWater
		/// can call it before anything listens.
		/// </summary>
		public Action<float> onWaterUpdate = y => { };

		public TaskExecuter GetTaskExecuter()
        {
            return taskExecuter;
        }

        public override UpdateCategory GetUpdateCategory()
        {
            return updateCategory;
        }

        /// <summary>
        /// UpdateWater reads squad, so SetSquad must already have run when Start is called.
        /// </summary>
        void Start()
        {
            tooltipTrigger = GetComponent<TooltipTrigger>();
            taskExecuter = GetComponent<TaskExecuter>();
            UpdateWater();
        }

        public override void CustomUpdate()
        {
        }

        /// <summary>
        /// Each call adds the three event handlers again, so calling it twice without
        /// UnsubscribeFromEvents makes each handler run twice per event.
        /// </summary>
        public void SetSquad(SquadObject squadObject)
        {
            this.squadObject = squadObject;
            squad = squadObject.squad;
            squadObject.squad.
                OnTransportSeatChanged += UpdateTransportSeats;
            squadObject.squad.
                OnWaterAmountChanged += UpdateWater;
            squadObject.squad.OnTeamMemberRemoved += this.SetTeamMembersSeats;
            SetTeamMembersSeats();
            UpdateTransportSeats();
            EvaluateExitPositions();
			UpdateWater();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeFromEvents();
        }

        private void OnDestroy()
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Called from both OnDisable and OnDestroy; removing a handler that is no longer attached
        /// does nothing, so the second call is harmless.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            if (squad != null)
            {
                squad.OnTransportSeatChanged -= UpdateTransportSeats;
                squad.OnWaterAmountChanged -= UpdateWater;
                squad.OnTeamMemberRemoved -= SetTeamMembersSeats;
            }
        }
        
        /// <summary>
        /// Rebuilds the member-to-seat map: it hides every seat and vehicle, gives seat 0 to the
        /// driver, then gives the following seats to the other members in squad.members order,
        /// cloning seat 0 when seats run out. Example: 2 seats and members [A, D, B] with D as
        /// driver gives D seat 0, A seat 1 and B a new clone at index 2; vehicle 2 is shown only if
        /// the list has a third entry.
        /// </summary>
        public void SetTeamMembersSeats()
        {
            seatsAssignment = new Dictionary<TeamMember, SpriteRenderer>();

            // disable seat and vehicle
            for (int i = 0; i < teamMemberSeats.Count; i++)
            {
                teamMemberSeats[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < vehicles.Count; i++)
            {
                vehicles[i].SetActive(false);
            }

            // assign first index to driver
            int nextFreeSeatIndex = 0;
            // Without a driver nothing is reserved, and the first member takes seat 0.
            TeamMember driver = squad.GetDriver();
            if (driver != null)
            {
                seatsAssignment.Add(driver, teamMemberSeats[0]);
                // activate driver vehicle
                if (!vehicles.IsNullOrEmpty())
                {
                    vehicles[0].SetActive(true);
                }
                nextFreeSeatIndex = 1;
            }

            // assign free seats by members list
            foreach (TeamMember tm in squad.members)
            {
                // Skips the driver, who was already seated above.
                if (!seatsAssignment.ContainsKey(tm))
                {
                    if (teamMemberSeats.Count > nextFreeSeatIndex)
                    {
                        seatsAssignment.Add(tm, teamMemberSeats[nextFreeSeatIndex]);
                    }
					else
					{
						// Reaching here means nextFreeSeatIndex equals the seat count, so the
						// clone appended below lands exactly at that index. It copies seat 0,
						// which was just hidden, so it also starts hidden.
						SpriteRenderer newSeat = Instantiate(teamMemberSeats[0], teamMemberSeats[0].transform.parent);
						teamMemberSeats.Add(newSeat);

						seatsAssignment.Add(tm, teamMemberSeats[nextFreeSeatIndex]);
					}
                    if (!vehicles.IsNullOrEmpty() && nextFreeSeatIndex < vehicles.Count)
                    {
                        vehicles[nextFreeSeatIndex].SetActive(true);
                    }
                    nextFreeSeatIndex++;
                }
            }
            // Seats stay hidden until this call, so only members that UpdateIconSprite shows
            // become visible.
            UpdateIconSprite();
        }

        /// <summary>
        /// Shows and colors the seat of each assigned member who is also in
        /// squadObject.listTeamMember. Seats of other assigned members are left as they are, which
        /// after SetTeamMembersSeats means hidden.
        /// </summary>
        public void UpdateIconSprite()
        {
            foreach (KeyValuePair<TeamMember, SpriteRenderer> pair in seatsAssignment)
            {
                if (!squadObject.listTeamMember.Contains(pair.Key))
                {
                    continue;
                }
                
                pair.Value.gameObject.SetActive(true);
                pair.Value.sprite = unitColors.GetSpriteForTeamMember(pair.Key);
            }
        }

        /// <summary>
        /// Hides the member's seat sprite while they are out of the car. The seat stays assigned,
        /// so TeamMemberEneter can show it again.
        /// </summary>
        public void TeamMemberLeave(TeamMember teamMember)
        {
            if (seatsAssignment.ContainsKey(teamMember))
            {
                seatsAssignment[teamMember].gameObject.SetActive(false);
            }
            else
            {
                Debug.LogError("no seat for teammember: " + teamMember.appearance.FullName + " in onsite car: " + this);
            }
        }

        public void TeamMemberEneter(TeamMember teamMember)
        {
            if (seatsAssignment.ContainsKey(teamMember))
            {
                seatsAssignment[teamMember].gameObject.SetActive(true);
            }
            else
            {
                Debug.LogError("no seat for teammember: " + teamMember.appearance.FullName + " in onsite car: " + this);
            }
        }

        /// <summary>
        /// Shows the first TransportCount seat objects and hides the rest; for example, 4 seats and
        /// a TransportCount of 2 show seats 0 and 1 and hide 2 and 3.
        /// </summary>
        private void UpdateTransportSeats()
        {
            if (gameObject == null)
            {
                Debug.LogError("OnSiteCar has been destroyed, but you still try to access it");
            }
            if (GameManager.instance.GameMode != GameMode.DUTY)
            {
                Debug.LogError("UpdateTransportSeats was invoked after duty ended");
                return;
            }

            // this == null uses Unity's equality, which is true for a destroyed component even
            // though the C# reference still exists.
            if(this == null || transportSeats == null || squad == null)
            {
                Debug.LogError("null onsite car");
                return;
            }

            // With fewer seat objects than transported people, the seats are left as they were.
            if (transportSeats.Count < squad.TransportCount)
            {
                Debug.Log("Too few transport seats in OnsiteCar!");
                return;
            }

            int index = 0;
            foreach (GameObject seat in transportSeats)
            {
                // A null entry is skipped without advancing index, so it takes no position in the
                // count.
                if (seat == null) continue;
                seat.SetActive(index < squad.TransportCount);
                index++;
            }
        }

        /// <summary>
        /// Passes the fill level as a fraction: 10 units in a 40-unit tank sends 0.25.
        /// </summary>
        public void UpdateWater()
        {
            if (onWaterUpdate != null)
            {
                float normalized = squad.WaterAmount / squad.VehicleType.WaterCapacity;
                onWaterUpdate(normalized);
            }
        }

        /// <summary>
        /// Returns the world position of the member's seat sprite; a member without a seat gets the
        /// car's own position.
        /// </summary>
        public Vector3 TeamMemberCarPos(TeamMember teamMember)
        {
            if (seatsAssignment.ContainsKey(teamMember))
            {
                return seatsAssignment[teamMember].transform.position;
            }
            else
            {
                Debug.LogError("no team member seat in seatAssignment");
                return transform.position;
            }
        }

        /// <summary>
        /// Returns the stored offset for the member's seat as it is, without adding it to any
        /// position, while the unassigned branch returns the car's world position. The seat 0
        /// lookup needs EvaluateExitPositions to have stored seat 0, which SetSquad does; the
        /// indexer throws if that entry is absent.
        /// </summary>
        public Vector3 TeamMemberExitPos(TeamMember teamMember)
        {
            if (seatsAssignment.ContainsKey(teamMember))
            {
                // Only seats 0 to 3 have exit offsets; a cloned seat beyond that copies seat 0,
                // so it uses seat 0's exit offset.
                Vector3 exitPos;
                if (seatsExitPos.TryGetValue(seatsAssignment[teamMember].gameObject, out exitPos))
                {
                    return exitPos;
                }
                return seatsExitPos[teamMemberSeats[0].gameObject];
            }
            else
            {
                Debug.LogError("no team member seat in seatAssignment");
                return transform.position;
            }
        }

        /// <summary>
        /// Sets exit offsets at plus or minus a quarter of the width and a half of the length,
        /// measured on the world bounds of the first Renderer under the squad's object. Example:
        /// width 2 and length 4 give seat 0 (0.5, 0, 2), seat 1 (0.5, 0, -2), seat 2 (-0.5, 0, 2)
        /// and seat 3 (-0.5, 0, -2).
        /// </summary>
        private void EvaluateExitPositions()
        {
            float widthX = squadObject.GO.GetComponentInChildren<Renderer>().bounds.size.x;
            float lengthZ = squadObject.GO.GetComponentInChildren<Renderer>().bounds.size.z;
            // Cleared first because Dictionary.Add throws on a key that is already present, which
            // a repeated call would otherwise hit.
            seatsExitPos.Clear();
            AddExitPosition(0, new Vector3(0.25f * widthX, 0f, 0.5f * lengthZ));
            AddExitPosition(1, new Vector3(0.25f * widthX, 0f, 0.5f * -lengthZ));
            AddExitPosition(2, new Vector3(-0.25f * widthX, 0f, 0.5f * lengthZ));
            AddExitPosition(3, new Vector3(-0.25f * widthX, 0f, 0.5f * -lengthZ));
        }

        private void AddExitPosition(int index, Vector3 offset)
        {
            // Cars with fewer than four seats simply get fewer exit entries.
            if (index < teamMemberSeats.Count)
            {
                seatsExitPos.Add(teamMemberSeats[index].gameObject, offset);
            }
        }

        /// <summary>
        /// Fills the tooltip with the vehicle's icons, a color for the squad type, stats, crew,
        /// transported people and the name of whoever threatens the crew. For an inactive unit it
        /// returns null before touching the tooltip.
        /// </summary>
        public TooltipTrigger DisplayInfo()
        {
            if (squad.unit.IsInactive)
            {
                return null;
            }

            TooltipTrigger tooltip = GetComponent<TooltipTrigger>();

            tooltipTrigger.icon = vehicleBackground;
            tooltipTrigger.icon2 = squad.VehicleIcon;

            // Only the four listed squad types are handled; any other type throws.
            switch (squad.Type)
            {
                case ManagementObject.ObjectType.POLICE:
                    {
                        tooltipTrigger.color = unitColors.policeColor;
                        break;
                    }
                case ManagementObject.ObjectType.MEDICAL:
                    {
                        tooltipTrigger.color = unitColors.medicalColor;
                        break;
                    }
                case ManagementObject.ObjectType.FIRE:
                    {
                        tooltipTrigger.color = unitColors.fireColor;
                        break;
                    }
                case ManagementObject.ObjectType.ARMY:
                    {
                        tooltipTrigger.color = unitColors.armyColor;
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            tooltipTrigger.nameText = squad.Name;

            List<Skill> skills = new List<Skill>
            {
                new Skill(LEManager.Get("text.descriptions.Top speed"), squad.vehicle.VehicleType.MaxSpeed, 300f)
            };

            // Transport and water stats are listed only for vehicles that have them.
            if (squad.VehicleType.TransportSeats > 0)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Transport seats"),
                    squad.VehicleType.TransportSeats, 6f));
            }

            if (squad.VehicleType.WaterCapacity > 0)
            {
                skills.Add(new Skill(LEManager.Get("text.descriptions.Water capacity"),
                    squad.VehicleType.WaterCapacity, 40f));
            }

            tooltipTrigger.skills = skills;
            tooltipTrigger.status = "hide";
            tooltipTrigger.teamMembers = squad.members;
            // Police cars list carried suspects and medical cars list carried injured people;
            // other types get an empty list.
            List<PersonDetails> persons = new List<PersonDetails>();
            if (squad.Type == ManagementObject.ObjectType.POLICE)
            {
                foreach (SuspectObject so in squad.SuspectsInVehicle)
                {
                    persons.Add(so.suspect.personDetails);
                }
            }
            if (squad.Type == ManagementObject.ObjectType.MEDICAL)
            {
                foreach (InjuredObject io in squad.InjuredInVehicle)
                {
                    persons.Add(io.injured.personDetails);
                }
            }
            tooltip.transportedDetails = persons;

            // Takes the threatener of the first threatened team member in listTeamMember order,
            // and stays empty when no member is threatened.
            tooltip.blockedBy = string.Empty;
            foreach (var teamMember in squadObject.listTeamMember)
            {
                if (teamMember.ThreatenBy != null)
                {
                    tooltip.blockedBy = teamMember.ThreatenBy.GetThreatenerName();
                    break;
                }
            }

            return tooltip;
        }
    }
}
