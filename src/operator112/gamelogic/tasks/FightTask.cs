/*
 * Runs one combatant's attack on one target in an onsite scene. Each loop step follows the target
 * while it is out of weapon range, counts down the cooldown, and fires when the cooldown is spent.
 * A shot spawns a bullet object once, moves it to the target or to a scattered miss point through
 * a coroutine on CoroutineRunner, and applies damage and stun when the bullet arrives. Suspect
 * attackers can turn on the scene's heavy-weapons flag and trigger the attack notification.
 * Team-member attackers are registered as fighting with their unit. Normal end and Abort both
 * despawn the bullet, re-queue a suspect to wait, end the unit's fight record and ask the scene to
 * re-check fights.
 */
using System;
using System.Collections;
using System.Linq;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using UnityEngine;
using Vectrosity;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class FightTask : GenericTask {
		/// <summary>
		/// Copies weapon stats once, so later changes to the equipment type do not reach an
		/// existing FightWeapon.
		/// </summary>
		public struct FightWeapon {
			public readonly float weaponRange;
			public readonly float weaponDamage;
			public readonly float weaponFireRate;
			public readonly float weaponAccuracy;
			public readonly float weaponStunAmount;
			public readonly Color weaponBulletColor;
			public readonly bool isFightingInCloseRange;
			public readonly bool isDanger;

			public FightWeapon(equipment.EquipmentType weaponType, bool isSuspect) {
				weaponDamage = weaponType.Damage;
				weaponFireRate = weaponType.FireRate;
				weaponRange = weaponType.Range;
				weaponAccuracy = weaponType.Accuracy;
				// Stun is 0 when the STUN bonus key is missing.
				weaponStunAmount = weaponType.bonuses.ContainsKey((int)EquipmentBonus.STUN)
					? weaponType.bonuses[(int)EquipmentBonus.STUN]
					: 0;

				weaponBulletColor = Color.white;

				if (!string.IsNullOrEmpty(weaponType.HexColor)) {
					// An unparsable colour logs a warning and falls back to white.
					if (!ColorUtility.TryParseHtmlString(weaponType.HexColor, out weaponBulletColor)) {
						Debug.LogWarningFormat("Coudn't parse bullet color for {0}.", weaponType.Id);
						weaponBulletColor = Color.white;
					}
				}

				// With the handicap on, suspect damage is set to 0.01 whatever the weapon's base
				// value.
				if (isSuspect && Config.instance.devConfig.game.fightHandicap) {
					this.weaponDamage = 0.01f;
				}

				// A range of 1.5 or less counts as close range, and DrawLine then disables the
				// bullet trail.
				this.isFightingInCloseRange = this.weaponRange <= 1.5f;
				this.isDanger = weaponType.IsDangers;
			}
		}

		private static readonly int UseFist = Animator.StringToHash("useFist");

		public static event Action<Scene> OnShootoutStarted;
		private IFightable attacker;
		private IFightable target;
		private OnsiteScene onsiteScene;
		private IncidentScene incidentScene;
		private bool isSuspect;
		private TaskExecuter taskExecuter;
		private FightWeapon weapon;
		public float cooldown;
		private VectorLine shotLine;
		private readonly float lineWidth = 40f;
		private readonly float lineFadeOutTime = 0.8f;
		private GameObject bullet;
		private OnSiteBullet onSiteBullet;
		private bool lineSetup;
		private float lineTimer;
		private readonly float yOffset = 0.1f;
		private OnsiteFollowTask follow;
		private IEnumerator following;
		private Unit myUnit;
		private TeamMember teamMember;
		private Material lineMaterial;
		private Vector3 bulletStart;
		private Vector3 bulletTarget;
		private Coroutine bulletCoroutine;
		private const float BULLET_TRAVEL_TIME = 0.3f;

		public FightTask(IFightable attacker, IFightable target, OnsiteScene onsiteScene, IncidentScene incidentScene,
			bool isSuspect = false) {
			this.attacker = attacker;
			this.target = target;
			this.onsiteScene = onsiteScene;
			this.incidentScene = incidentScene;
			this.isSuspect = isSuspect;

			// isSuspect is assigned first because FightWeapon reads it to apply the suspect
			// handicap.
			SetWeapon(attacker.Weapon());

			if (isSuspect) {
				if (weapon.isDanger) {
					onsiteScene.UseHeavyWeapons = true;
				}

				var hasStartedFight = false;

				// Every suspect recalculates its fight chance. NotifyAttack runs only for the
				// first suspect found in SUSPECT_FIGHTING state.
				foreach (var suspect in OnsiteLogic.GetSuspects(onsiteScene)) {
					suspect.CalculateFightChance();
					if (!hasStartedFight && suspect.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING) {
						hasStartedFight = true;
						NotifyAttack();
					}
				}
			}

			// Example: fire rate 2 with bonus 0.25 gives 2 × 0.75 = 1.5; a bonus of 1 or more
			// gives 0.
			cooldown = weapon.weaponFireRate * (1f - Mathf.Min(1f, attacker.GetFireRateBonus()));

			lineMaterial = Resources.Load<Material>("Onsite/FightLine");
			taskExecuter = attacker.GetTaskExecuter();
			InformUnitAboutFight();
		}

		private bool weaponChanged;

		/// <summary>
		/// An empty or null type falls back to the "e_fist" equipment.
		/// </summary>
		public void SetWeapon(string weaponType) {
			if (string.IsNullOrEmpty(weaponType)) {
				weapon = new FightWeapon(GameContent.instance.GetEquipmentTypeById("e_fist"), isSuspect);
			} else {
				weapon = new FightWeapon(GameContent.instance.GetEquipmentTypeById(weaponType), isSuspect);
			}
		}

		public override void Abort() {
			if (follow != null) follow.Abort();

			taskExecuter.OnTaskAbort();
			SuspectReset();
			InformUnitAboutFightEnd();
			DestroyLine();

			onsiteScene.OnSceneFightCheck();
		}

		/// <summary>
		/// An inactive target aborts the task here as well as returning false.
		/// </summary>
		public override bool CheckExecutionConditions() {
			if (!target.Active) {
				Abort();
			}

			return target.Active;
		}

		/// <summary>
		/// Runs once per scene, because the flag is set before any squad-type check. Only police
		/// squads get radio calls, but an after-action entry is added for any squad. A shootout
		/// event also needs a dangerous weapon and at least two fighting suspects.
		/// </summary>
		public void NotifyAttack() {
			if (onsiteScene.notifiedUnderFire) return;
			if (!(target is TeamMemberObject)) return;

			var targetTeamMember = (TeamMemberObject) target;

			if (targetTeamMember.member == null || targetTeamMember.member.assignedSquad == null ||
			    targetTeamMember.member.assignedSquad.unit == null)
				return;

			onsiteScene.notifiedUnderFire = true;

			if (targetTeamMember.member.assignedSquad.Type == ManagementObject.ObjectType.POLICE) {
				if (weapon.isDanger) {
					if (onsiteScene.onsiteItems.Count(o => o.OnsiteType == OnsiteItemType.SUSPECT_FIGHTING) >= 2) {
						OnShootoutStarted?.Invoke(onsiteScene.sceneMarker);
						OnShootoutStarted = null;
					}

					targetTeamMember.member.assignedSquad.unit.TellOnRadioUnderFire();
				} else {
					targetTeamMember.member.assignedSquad.unit.TellOnRadioAttacked();
				}
			}

			incidentScene.AddAarFormat("aar_started_fight", attacker.PersonDetails.FullName);
		}

		public override IEnumerator Execute() {
			while (target.Active) {
				CheckWeaponChange();

				if (Distance > weapon.weaponRange) {
					follow = new OnsiteFollowTask(taskExecuter, target.GO, onsiteScene, (LogicObject) attacker);
					follow.TaskStarted();
					following = follow.Execute();
					while (following.MoveNext()) {
						// && binds tighter than ||, so following stops when the attacker is in
						// range and in the same area, or when the weapon has just switched, since
						// that can change the range.
						if (Distance < weapon.weaponRange &&
						    onsiteScene.SameArea(taskExecuter.transform.position, target.Position) ||
						    CheckWeaponChange()) break;
						yield return following.Current;
					}

					follow.TaskEnded();
				}

				// The cooldown counts down only in frames that do not attack. An out-of-range
				// Attack call returns without resetting it, so the next in-range frame fires at
				// once.
				if (cooldown <= 0f) {
					Attack();
				} else {
					cooldown -= TimeController.GameTimeDelta;
				}

				yield return null;
			}

			DestroyLine();
			SuspectReset();
			InformUnitAboutFightEnd();

			onsiteScene.OnSceneFightCheck();
		}

		private void DestroyLine() {
			if (bulletCoroutine != null) {
				CoroutineRunner.instance.StopCoroutine(bulletCoroutine);
			}

			if (bullet != null) {
				PrefabsDatabase.Despawn(bullet);
				bullet = null;
				lineSetup = false;
			}
		}

		/// <summary>
		/// Lets a non-suspect switch once, from a non-dangerous weapon to the one returned by
		/// Weapon(true), after the scene turns on heavy weapons.
		/// </summary>
		private bool CheckWeaponChange() {
			if (isSuspect) return false;
			if (weaponChanged) return false;
			if (weapon.isDanger) return false;
			if (!onsiteScene.UseHeavyWeapons) return false;
			SetWeapon(attacker.Weapon(true));
			weaponChanged = true;
			return true;
		}

		/// <summary>
		/// Called on both normal end and Abort, so a suspect always falls back to waiting for a new
		/// target.
		/// </summary>
		private void SuspectReset() {
			if (!isSuspect) return;
			var suspect = taskExecuter.GetComponent<OnsiteSuspect>();
			taskExecuter.EnqueueTask(new WaitForTargetTask(suspect.suspectObject, onsiteScene.IncidentScene));
		}

		private void InformUnitAboutFight() {
			if (isSuspect) return;

			if (!(attacker is TeamMemberObject)) return;

			teamMember = ((TeamMemberObject) attacker).member;

			if (teamMember == null || teamMember.assignedSquad == null || teamMember.assignedSquad.unit == null)
				return;

			myUnit = teamMember.assignedSquad.unit;

			myUnit.MemberFighting(teamMember);
		}

		private void InformUnitAboutFightEnd() {
			if (myUnit != null && teamMember != null) {
				myUnit.MemberStopsFighting(teamMember);
			}
		}

		private float Distance {
			get { return Vector3.Distance(attacker.Position, target.Position); }
		}

		/// <summary>
		/// A hit needs Random.value below the attacker's hit chance. Misses are drawn too, and
		/// either way the cooldown restarts.
		/// </summary>
		private void Attack() {
			if (Distance >= weapon.weaponRange) {
				return;
			}

			if (!lineSetup) {
				SetUpLine();
			}

			if (Random.value < attacker.HitChance(weapon)) {
				DrawLine(true);
				if (target.Active == false) Abort();
			} else {
				DrawLine(false);
			}

			cooldown = weapon.weaponFireRate * (1f - Mathf.Min(1f, attacker.GetFireRateBonus()));
			lineTimer = lineFadeOutTime;
		}

		private void SetUpLine() {
			bullet = PrefabsDatabase.instance.Spawn("OnsiteBullet");
			onSiteBullet = bullet.GetComponent<OnSiteBullet>();
			bullet.transform.SetParent(onsiteScene.transform, false);
			bullet.transform.position = LineStartPoint;
			bullet.transform.localScale = Vector3.one;
			bullet.gameObject.SetActive(false);


			onSiteBullet.sprite.color = weapon.weaponBulletColor;

			lineSetup = true;
		}

		private void DrawLine(bool hit) {
			Debug.DrawLine(LineStartPoint, LineEndPoint, Color.red);
			bullet.gameObject.SetActive(true);
			if (weapon.isFightingInCloseRange) {
				onSiteBullet.trailRenderer.enabled = false;
			}

			bulletStart = LineStartPoint;

			if (hit) {
				bulletTarget = LineEndPoint;
			} else {
				// A miss lands up to 2 units off the target on x and z.
				bulletTarget = new Vector3(LineEndPoint.x + Random.Range(-2f, 2f), LineEndPoint.y,
					LineEndPoint.z + Random.Range(-2f, 2f));
			}

			// Damage is applied when this coroutine finishes, not during Attack.
			bulletCoroutine = CoroutineRunner.instance.StartCoroutine(BulletMove(hit));
		}

		/// <summary>
		/// Both line ends are raised by yOffset so the bullet travels slightly above the ground
		/// positions.
		/// </summary>
		private Vector3 LineStartPoint {
			get {
				var position = attacker.Position;
				return new Vector3(position.x, position.y + yOffset,
					position.z);
			}
		}

		private Vector3 LineEndPoint {
			get {
				var position = target.Position;
				return new Vector3(position.x, position.y + yOffset,
					position.z);
			}
		}

		/// <summary>
		/// Movement uses Time.deltaTime rather than game time. Percent is clamped, so the bullet
		/// ends exactly at bulletTarget after about 0.3 seconds.
		/// </summary>
		private IEnumerator BulletMove(bool hit) {
			var duration = 0f;
			while (duration <= BULLET_TRAVEL_TIME) {
				if (bullet == null) yield break;
				duration += Time.deltaTime;

				float percent = Mathf.Clamp01(duration / BULLET_TRAVEL_TIME);
				bullet.transform.position = Vector3.LerpUnclamped(bulletStart, bulletTarget, percent);
				yield return null;
			}

			if (hit && target != null && target.Active) {
				var damage = weapon.weaponDamage;

				// A non-team-member attacker deals only 0.01 to a target whose faction is set and
				// is not "__default".
				if (!attacker.IsTeamMember && !string.IsNullOrEmpty(target.Faction) && target.Faction != "__default") {
					damage = 0.01f;
				}

				target.TakeDamage(damage, DamageType.FIGHT, attacker);
				// Stun length is the weapon's stun plus the attacker's vehicle stun bonus; nothing
				// happens when the sum is 0 or less.
				var stunDuration = weapon.weaponStunAmount + attacker.GetVehicleStunBonus();
				if (stunDuration > 0f) target.Stun(stunDuration);
			}

			if (bullet != null) {
				bullet.SetActive(false);
			}
		}
	}
}
