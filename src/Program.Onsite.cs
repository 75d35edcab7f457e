using System.Linq;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// What a duty's dispatching and onsite work ask for by name: the units' path markers, the
        /// clickable tags of units and scenes, and the onsite scene's prefabs, as their prefab
        /// files hold them.
        /// </summary>
        static void BuildOnsite(PrefabsDatabase prefabs)
        {
            var set = Asset<PrefabsSet>();
            var colors = Host.FindPrefab("GroundUnit").GetComponentInChildren<UnitTag>(true).unitColors;
            // The end of a unit's path on the map, and of its queued task's path.
            Prefab<Transform>(set, "LineEnding");
            Prefab<Transform>(set, "TaskQueueLineEnding");

            // The tags are what the player clicks on the map; a unit's status icon shows its state.
            foreach (string marker in new[] { "GroundUnit", "AirUnit" })
            {
                var unit = Host.FindPrefab(marker).GetComponent<Unit>();
                var unitTag = unit.GetComponentInChildren<UnitTag>(true);
                unitTag.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.25f, 0.05f, 0.25f);
                unitTag.TagStacker = unit.tagStacker;
                unit.statusDisplay.unitStatusSprites = Asset<UnitStatusSprites>();
            }
            var sceneTag = Host.FindPrefab("IncidentScene").GetComponent<Scene>().tag;
            sceneTag.boxCollider1 = sceneTag.gameObject.AddComponent<BoxCollider>();
            sceneTag.boxCollider1.size = new Vector3(0.25f, 0.05f, 0.25f);
            sceneTag.boxCollider2 = sceneTag.gameObject.AddComponent<BoxCollider>();

            // A dispatcher's portrait on the districts he runs and on his radio bubble; a called
            // reinforcement's mark where it is bound.
            Part(Prefab<PersonSprite>(set, PersonSprite.prefabName));
            Part(Host.FindPrefab("RadioTooltipDispatcher").GetComponent<RadioTooltip>(), "personSpriteProxy");
            Child(Prefab<Transform>(set, "reinforcementIndicator").gameObject, "vehicleIcon").AddComponent<SpriteRenderer>();

            // The onsite scene's picture: its images, and the area where its people and works stand.
            Prefab<Transform>(set, "background");
            var background = Prefab<OnsiteBackground>(set, "BasicBackground");
            background.imagesContainer = Child(background.gameObject, "Image").transform;
            // The picture's parts that an event shows or hides by name (a building site's).
            foreach (string part in new[] { "Building", "Road", "Pipe", "Water", "Electric", "ElectricBox" })
                Child(background.imagesContainer.gameObject, part);
            background.spawnAreas = new[] { Child(background.gameObject, "spawnArea").AddComponent<BoxCollider>() };
            background.spawnAreas[0].transform.localPosition = new Vector3(3f, 0f, 0f);
            background.spawnAreas[0].size = new Vector3(6f, 8f, 1f);
            Part(background);

            // A squad's vehicle parks at the scene's edge, its crew on its seats: a model for each
            // vehicle type, and the one that stands in for a missing model.
            foreach (string model in GameContent.instance.GetAllVehicles().Select(v => v.OnsiteModel).Append("ve_poltrans").Distinct())
            {
                var car = Onsite<OnsiteCar>(set, model);
                car.GetComponent<BoxCollider>().size = new Vector3(1.2f, 1f, 2.4f);
                car.GetComponent<TaskExecuter>().maxSpeed = 3f;
                var body = Child(car.gameObject, "model");
                body.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(1.2f, 1f, 2.4f)) };
                body.AddComponent<MeshRenderer>();
                car.unitColors = colors;
                Set(car, "teamMemberSeats", Enumerable.Range(0, 4).Select(i => Child(car.gameObject, "seat" + i).AddComponent<SpriteRenderer>()).ToList());
                Set(car, "transportSeats", Enumerable.Range(0, 4).Select(i => Child(car.gameObject, "transportSeat" + i)).ToList());
                Part(car);
            }

            // The crew, the people and the works of a scene.
            foreach (string member in new[] { "SquadMemberPolice", "SquadMemberMedical", "SquadMemberFire" })
                Part(Onsite<OnsiteTeamMember>(set, member));
            Part(Onsite<OnsiteDead>(set, "Dead"));
            Part(Onsite<OnsiteInjured>(set, "Injured"));
            Part(Onsite<OnsiteSuspect>(set, "Suspect"));
            // A work shows its icon and progress; the work on a person (the dead) stands over it.
            foreach (string work in new[] { "TechWork", "FireWork", "PoliceWork", "MedicalWork", "SearchWork", "DefuseWork" })
                WorkIcon(Onsite<OnsiteWork>(set, work), colors);
            WorkIcon(Prefab<OnsiteWork>(set, "OnsiteWork"), colors);
            Part(Prefab<OnSiteBullet>(set, "OnsiteBullet"));

            prefabs.PrefabsSources.Add(set);
        }

        static void WorkIcon(OnsiteWork icon, UnitColors colors)
        {
            Set(icon, "unitColors", colors);
            Part(icon);
        }

        /// <summary>
        /// An object of the onsite scene: run by its tasks, solid to the others, with its script.
        /// </summary>
        static T Onsite<T>(PrefabsSet set, string name) where T : Component
        {
            var executer = Prefab<TaskExecuter>(set, name);
            executer.gameObject.AddComponent<Animator>();
            executer.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
            executer.gameObject.AddComponent<Rigidbody>();
            Part(executer);
            return executer.GetComponent<T>() ?? executer.gameObject.AddComponent<T>();
        }
    }
}
