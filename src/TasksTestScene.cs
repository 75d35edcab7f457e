/*
 * Sets up a small tasks test scene. Init builds minimal level data with one squad, one vehicle and
 * one police member, hands it to GameManager, starts management deployment, and polls each frame
 * until the incidents generator exists before starting duty. It then spawns a patrolling target
 * object from the squad prefab. In Update, pressing T makes the first selected unit chase that
 * target. SpawnPlanes is a separate endless loop that places a plane every 15 seconds.
 */
using UnityEngine;
using System.Collections;

using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.gamelogic.tasks;


public class TasksTestScene : MonoBehaviour
{

	public com.drarezo.worldmaker.CityTileMap Map;
	public GameObject squadGameObjectPrefab;
	public GameObject planePrefab;
	private GameObject criminalGameObject;
	// Use this for initialization
	void Start()
	{
		StartCoroutine(Init());
	}

	/// <summary>
	/// Runs as a coroutine so it can yield while waiting for GameManager to create the incidents
	/// generator.
	/// </summary>
	IEnumerator Init()
	{
		LevelData lvd = new LevelData();
		lvd.squads = new System.Collections.Generic.List<Squad>();
		lvd.squads.Add(new Squad("pan Zbyszek"));
		lvd.vehicles = new System.Collections.Generic.List<VehicleInstance>();
		lvd.vehicles.Add(new VehicleInstance("ve_polbike"));
		// Both the vehicle and the member point at the same squad instance, which links them into
		// one unit.
		lvd.vehicles[0].assignedSquad = lvd.squads[0];
		lvd.members = new System.Collections.Generic.List<TeamMember>();
		lvd.members.Add(new TeamMember());
		lvd.members[0].type = ManagementObject.ObjectType.POLICE;
		lvd.members[0].assignedSquad = lvd.squads[0];

		GameManager.instance.SetLevelData(lvd);
		GameManager.instance.cityGameObject = Map;
		GameManager.instance.StartInManagementDeployment(true);
		// StartDuty is called only after this loop exits, so it never runs while the generator is
		// still null.
		while (GameManager.instance.IncidentsGenerator == null)
		{
			yield return null;
		}

		GameManager.instance.StartDuty(false);


		criminalGameObject = Instantiate(squadGameObjectPrefab);
		criminalGameObject.name = "MrBadCriminal";
		criminalGameObject.SetActive(true);
		var gf = criminalGameObject.GetComponent<GroundFollower>();
		var te = criminalGameObject.GetComponent<TaskExecuter>();
		// The node position is also used as the spawn position, so the executer starts on the node
		// it is attached to.
		te.AttachedToNode = new Vector3(4f, 0f, -4f);
		criminalGameObject.transform.localPosition = te.AttachedToNode;
		gf.AssignSquad(new Squad());
		te.maxSpeed = 1f;
		te.acceleration = 1f;
		gf.EnqueuePatrolTask();

		yield return null;

	}

	// Update is called once per frame
	void Update()
	{
		// Needs at least one selected unit, and Init must have created criminalGameObject first.
		if (InputManager.GetKey(KeyCode.T) && GameManager.instance.selectedUnits.Count > 0)
		{
			GameManager.instance.selectedUnits[0].EnequeueChaseTask(criminalGameObject.GetComponent<TaskExecuter>());
		}
	}

	IEnumerator SpawnPlanes()
	{
		while (true)
		{
			var plane = Instantiate(planePrefab);
			var u = plane.AddComponent<Unit>();

			// Flattening a random sphere point and normalising it gives a random horizontal
			// direction; times 5 and offset by (2,3,-4), the plane lands on a circle of radius 5
			// at height 3.
			Vector3 pos = Random.onUnitSphere;
			pos.y = 0f;
			pos.Normalize();

			plane.transform.position = pos * 5f + new Vector3(2, 3, -4);
			// When the unit runs this task, it destroys the plane it belongs to.
			u.TryEnqueueTask(new CallFunctionTask(() =>
			{
				Destroy(plane);
			}));
			yield return new WaitForSeconds(15f);

		}
	}
}
