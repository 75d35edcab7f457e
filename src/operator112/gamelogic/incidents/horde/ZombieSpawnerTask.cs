/*
 * Runs the zombie part of an on-site scene, moving horde members into the scene as fighting
 * suspects and ending the scene by solve, timeout or loop exit. The end flag starts true, which
 * means only waiting for the scene to empty until NewParentScene or SetEndOnFalse clears it. Each
 * suspect created here, or already present at construction, takes one from the horde's count and
 * carries a HordeDamager, so its end action raises killed. SceneEnd reports kills and, when the
 * horde still stands at the scene marker, gives one count back to the horde for each suspect left.
 */
using System.Collections;
using System.Security.Policy;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using UnityEngine;

				namespace com.drarezo.operator112.gamelogic.incidents.horde
{

	public class ZombieSpawnerTask : ITask
	{
		private OnsiteScene onsiteScene;
		public IHord horde;
		private float timer;
		private float timeout;
		/// <summary>
		/// Cap on active zombies; new waves are spawned only while ZombieCounter is below it.
		/// </summary>
		private int maxZombie;
		private float spawnDelayGTS;
		private HordeFightScene config;
		private ExprParsedOrRaw damager;

		/// <summary>
		/// While true the task only waits for the scene's items to run out; it is also set when a
		/// spawn finds the horde empty.
		/// </summary>
		public bool end;
		public int killed;


		/// <summary>
		/// Optional extra gate. Without it the incident is flagged as a scenario, and with it
		/// Execute can also finish once the scene's horde count reaches zero.
		/// </summary>
		private System.Func<bool> adishonalExecutionConditions;
		public ZombieSpawnerTask(OnsiteScene onsiteScene, IHord horde, System.Func<bool> _adishonalExecutionConditions = null)
		{
			this.adishonalExecutionConditions = _adishonalExecutionConditions;
			this.onsiteScene = onsiteScene;
			this.horde = horde;
			this.end = true;
			this.config = horde.GetConfig();
			if (this.adishonalExecutionConditions == null)
			{
				onsiteScene.sceneMarker.IncidentInstance.IsScenario = true;
				onsiteScene.sceneMarker.IncidentInstance.disableScenarioIcon = true;
			}
			// The idle timer restarts from timeout on every pass in which squads are present.
			this.timer = this.timeout = config.timeout;
			this.maxZombie = config.maxInfected;
			this.spawnDelayGTS = config.spawnDelayGTS;
			this.damager = new ExprParsedOrRaw
			{
				parsed = new HordeDamager(horde, this)
			};
			// Suspects already in the scene are charged against the horde and given the damager,
			// so their kills are counted like spawned ones.
			foreach (var obj in this.onsiteScene.onsiteItems)
			{
				if (obj is SuspectObject)
				{
					horde.DealDamageToHorde(1);
					obj.onsiteItem.actionOnEnd = this.damager;
				}
			}            
		}

		/// <summary>
		/// Moves the task to another horde, rebuilding the damager only when the horde object
		/// differs, and always restarts spawning.
		/// </summary>
		public void NewParentScene(SceneHorde horde)
		{
			if (horde != (SceneHorde)this.horde)
			{
				this.horde = horde;
				this.damager = new ExprParsedOrRaw
				{
					parsed = new HordeDamager(horde, this)
				};
			}
			this.end = false;
		}
        
		public void SetEndOnFalse()
		{
			end = false;
		}

		public void Abort()
		{
			if (this.onsiteScene != null && this.onsiteScene.IncidentInstance != null)
			{
				this.onsiteScene.IncidentInstance.IsScenario = false;
			}
		}

		/// <summary>
		/// Ends the scenario flag and reports kills. Remaining suspects are returned to the horde
		/// only if the horde is a SceneHorde that still exists and the marker is missing or within
		/// 1 unit of the horde; 3 suspects left means three calls of DealDamageToHorde(-1).
		/// </summary>
		public void SceneEnd()
		{
			this.onsiteScene.IncidentInstance.IsScenario = false;
			if (config.logKilledInfecteds)
			{
				UnityEngine.Debug.LogWarning("Killed infecteds: " + killed);
			}
			if (this.killed > 0)
			{
				this.onsiteScene.IncidentScene.AddAarFormat("aar_infecteds_killed", this.killed);
			}
			SceneHorde sceneHord = this.horde as SceneHorde;
			if (sceneHord == null || sceneHord.transform == null)
			{
				return;
			}
			if (this.onsiteScene != null && this.onsiteScene.onsiteItems != null && horde != null)
			{
				if ((this.onsiteScene.sceneMarker == null || Vector3.Distance(this.horde.GetPosition(), this.onsiteScene.sceneMarker.transform.position) < 1f))
				{
					foreach (var item in this.onsiteScene.onsiteItems)
					{
						if (item is SuspectObject)
						{
							this.horde.DealDamageToHorde(-1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires a live, unended scene marker and, if given, a true extra condition.
		/// </summary>
		public bool CheckExecutionConditions()
		{
			bool sceneMarkerConditions = !(this.onsiteScene == null || this.onsiteScene.sceneMarker == null || this.onsiteScene.sceneMarker.Ended);
			bool adishonalExecutionConditions = true;
			if(this.adishonalExecutionConditions != null)
			{
				adishonalExecutionConditions = this.adishonalExecutionConditions();
			}
			return sceneMarkerConditions && adishonalExecutionConditions;
		}

		/// <summary>
		/// Runs once per frame. With end set it solves the scene once no items remain. With no
		/// squads it counts game time down and times out at zero. With squads it resets the timer
		/// and spawns a wave while under the zombie cap.
		/// </summary>
		public IEnumerator Execute()
		{
			while (true)
			{
				if (this.onsiteScene == null || this.onsiteScene.sceneMarker == null || this.onsiteScene.sceneMarker.Ended)
				{
					break;
				}
				if (end)
				{
					if (this.onsiteScene.onsiteItems.Count == 0)
					{
						this.SceneEnd();
						this.onsiteScene.sceneMarker.IncidentScene.Solve();
						yield break;
					}
				}
				else if (this.onsiteScene.squads.IsNullOrEmpty<SquadObject>())
				{
					this.timer -= TimeController.GameTimeDelta;
					if (this.timer <= 0f)
					{
						this.SceneEnd();
						this.onsiteScene.sceneMarker.IncidentScene.TimeOut();
						yield break;
					}
				}
				else
				{
					this.timer = this.timeout;
					if (this.ZombieCounter() < this.maxZombie)
					{
						// Integer Random.Range excludes its upper bound, hence the +1: a config of
						// (2, 4) yields 2, 3 or 4 zombies.
						int toSpawn = UnityEngine.Random.Range(this.config.minMaxForSingleSpawn.x, this.config.minMaxForSingleSpawn.y + 1);
						for (int i = 0; i < toSpawn; i++)
						{
							// Each zombie is taken from the horde; once the horde is empty, end is
							// set so the task moves on to waiting for the scene to clear.
							if (this.horde.GetApproxCount() > 0)
							{
								this.horde.DealDamageToHorde(1);
								SuspectObject suspect = this.onsiteScene.MakeItem(this.CreateZombie(), this.RandomizePosition()).GetComponent<OnsiteSuspect>().suspectObject;
								suspect.EnqueueTask(new FindTargetTask(suspect, this.onsiteScene.IncidentScene));
                                UnityEngine.Debug.Log("Zombi");
							}
							else
							{
								UnityEngine.Debug.LogError("you try spawn zombi who shoud not exists");
								end = true;
							}
						}
						// Pauses between waves using gameplay time via the shared wait helper.
						yield return utilities.Utils.WaitByGameplayTime(this.spawnDelayGTS, () => this.ZombieCounter() > 1);
					}

					// With an extra condition and no horde left in this scene, the scene may now
					// be solved from item updates, barque items are flagged as not spawned, and
					// the loop ends.
					if(this.adishonalExecutionConditions != null && onsiteScene.IncidentScene.howManyZombiInHord <= 0)
                    {
						onsiteScene.sceneMarker.scenrioEnableToSolveFromUpdateOnsiteItems = true;
						onsiteScene.UpdateOnsiteItems();
						foreach (var item in onsiteScene.onsiteItems)
                        {
							if(item.onsiteItem.barque)
                            {
								item.WasSpawned = false;
                            }
                        }

						if(onsiteScene.IncidentScene.howManyZombiInHord < 0)
                        {
							UnityEngine.Debug.LogError("why this.onsiteScene.IncidentScene.howManyZombiInHord < 0");
						}
						break;
                    }
				}
				yield return null;
			}
			// Runs after the loop breaks; the end and timeout paths return before reaching it.
			this.SceneEnd();
		}

		/// <summary>
		/// Counts active items that are suspects of the ZOMBIE faction or incident suspects flagged
		/// as zombie.
		/// </summary>
		public int ZombieCounter()
		{
			int num = 0;
			foreach (OnsiteItemObject onsiteItemObject in this.onsiteScene.onsiteItems)
			{
				bool flag = onsiteItemObject is SuspectObject && (onsiteItemObject as SuspectObject).Faction == "ZOMBIE";
				bool flag2 = onsiteItemObject.onsiteItem is IncidentSuspect && (onsiteItemObject.onsiteItem as IncidentSuspect).zombie;
				if (onsiteItemObject.Active)
				{
					if (flag || flag2)
					{
						num++;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// True once the scene or marker is gone or ended, end is set, or the horde is missing or
		/// empty.
		/// </summary>
		public bool ShouldEnd()
		{
			return this.onsiteScene == null || this.onsiteScene.sceneMarker == null ||
				this.onsiteScene.sceneMarker.Ended || this.end || this.horde == null || this.horde.GetApproxCount() == 0;
		}

		/// <summary>
		/// Fighting suspect flagged as zombie whose end action is the shared damager, so its end
		/// adds to killed.
		/// </summary>
		private IncidentSuspect CreateZombie()
		{
			var suspectInfectedVariant1 = new IncidentSuspect()
			{
				zombie = true,
				onsiteItemType = OnsiteItemType.SUSPECT_FIGHTING,
				actionOnEnd = this.damager
			};
			suspectInfectedVariant1.BuildPersonDetails();
			return suspectInfectedVariant1;
		}

		/// <summary>
		/// Spawns along a fixed x of 11 with z drawn from -11 to 11, both bounds inclusive for
		/// floats.
		/// </summary>
		private Vector3 RandomizePosition()
		{
			return new Vector3(11f, 0f, UnityEngine.Random.Range(-11f, 11f));
		}

		public void TaskEnded()
		{
		}

		public void TaskStarted()
		{
		}
	}
}
