/*
 * Asset, creatable from the editor's asset menu, that holds hat sprites assigned in the inspector
 * and serves GetHat for the hat provider base by mapping each handled HatType to its field.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people {
	/// <summary>
	/// This object contains one sprite per TeamMemberType.
	/// </summary>
	[CreateAssetMenu(fileName = "SingleHats", menuName = "ScriptableObjects/Single Hats")]
	public class SingleHats : HatProvider {
		public Sprite medic, police, policeSergeant, swat, riot, fire, heavyFire, fireSergeant, army, doctor, dispatcher, bomb, radioactive, pandemic, mask; 

		public override Sprite GetHat(HatType type) {
			// An unassigned field returns null, as NONE does. Any type without a case here logs an
			// error and also returns null, so callers must handle null in every case.
			switch (type) {
			case HatType.MEDIC:
				return medic;
			case HatType.POLICE:
				return police;
			case HatType.FIRE:
				return fire;
			case HatType.ARMY:
				return army;
			case HatType.HEAVY_FIRE:
				return heavyFire;
			case HatType.SWAT:
				return swat;
			case HatType.RIOT:
				return riot;
			case HatType.BOMB:
				return bomb;
			case HatType.RADIOACTIVE:
				return radioactive;
			case HatType.DISPATCHER:
				return dispatcher;
			case HatType.MEDIC_DOCTOR:
				return doctor;
			case HatType.FIRE_SERGEANT:
				return fireSergeant;
			case HatType.POLICE_SERGEANT:
				return policeSergeant;
			case HatType.NONE:
				return null;
 			case HatType.PANDEMIC:
				return pandemic;
			default:
				Debug.LogError("Tried to get hat of type: " + type + " from team members hats and failed");
				return null;
			}
		}
	}
}
