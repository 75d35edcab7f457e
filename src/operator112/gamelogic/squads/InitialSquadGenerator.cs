/*
 * Creates squads (a vehicle plus crew members) and registers them in level data through
 * LevelDataHelper. The main path grants vehicles for career-point thresholds not yet rewarded,
 * seeds water districts flagged for initial squads, then spreads the granted vehicles over
 * districts not yet recorded as initialised. Every GenerateRandom overload ends in
 * GenerateRandomGenericSquad, which picks a member constructor from an object type and fills every
 * seat. Granting vehicles also marks thresholds as used and adds their money bonus, so repeated
 * calls reward each threshold once.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using System;
using System.Linq;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.utilities.collections;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.squads
{
    public class InitialSquadGenerator
    {
        public void GenerateSquads(LevelData levelData)
        {
            GenerateAdditionalSquads(levelData, GameManager.instance.CityArea);
        }

        /// <summary>
        /// Water districts are seeded before the early return, so they get squads even when no
        /// career vehicles are due.
        /// </summary>
        private void GenerateAdditionalSquads(LevelData levelData, CityArea cityArea)
        {
            var toAdd = GetAvailableVehiclesToAdd(levelData, cityArea);
            foreach (var waterDistrict in cityArea.WaterDistricts)
            {
                if (waterDistrict.SpawnInitialSquads)
                {
                    GenerateInitialWaterDistrictSquads(waterDistrict);
                }
            }

            if (toAdd.Count == 0)
            {
                return;
            }

            // Relies on cityArea.Districts keeping a stable order with already initialised
            // districts as its prefix: dropping the first N entries, N being the count of recorded
            // names, leaves only new districts, whose names are then recorded.
            var districts = cityArea.Districts.ToArray().ToList();
            districts.RemoveRange(0, levelData.districtsNamesWithInitializedSquads.Count);
            levelData.districtsNamesWithInitializedSquads.AddRange(districts.Select(d => d.DistrictName));


            // Deals vehicles round-robin in sorted order: 5 vehicles over new districts A and B go
            // A, B, A, B, A. With no new districts each vehicle goes to a random district instead.
            while (toAdd.Count > 0)
            {
                if (districts.Count > 0)
                {
                    foreach (var district in districts)
                    {
                        if (toAdd.Count == 0)
                        {
                            break;
                        }

                        string vehicleTypeId = toAdd[0].Id;
                        toAdd.RemoveAt(0);
                        LevelDataHelper.AddSquad(GenerateRandom(levelData, vehicleTypeId), district);
                    }
                }
                else
                {
                    string vehicleTypeId = toAdd[0].Id;
                    toAdd.RemoveAt(0);
                    LevelDataHelper.AddSquad(GenerateRandom(levelData, vehicleTypeId),
                        cityArea.Districts.RandomElement());
                }
            }
        }

        public void GenerateInitialWaterDistrictSquads(WaterDistrict waterDistrict)
        {
            var units = GetWaterUnitsForDistrict(waterDistrict,
                Singleton<Config>.instance.devConfig.game.waterConfig.initialWaterUnits);
            var levelData = LevelDataHelper.GetLevelData();
            for (int i = 0; i < units.Count; i++)
            {
                LevelDataHelper.AddSquad(GenerateRandom(levelData, units[i]), waterDistrict);
            }
        }

        /// <summary>
        /// Picks the tier with the largest minArea not above the water area: with tiers 0, 100 and
        /// 500 and an area of 250, the 100 tier wins. If no tier fits, the smallest tier's units
        /// are returned; an empty array makes Last throw.
        /// </summary>
        public List<string> GetWaterUnitsForDistrict(WaterDistrict waterDistrict,
            InitialWaterUnits[] initialWaterUnits)
        {
            var orderedDescending = initialWaterUnits.OrderByDescending(i => i.minArea);
            foreach (var initialWaterUnit in orderedDescending)
            {
                if (waterDistrict.WaterPolygons.Water.absArea >= initialWaterUnit.minArea)
                {
                    return initialWaterUnit.units;
                }
            }

            return orderedDescending.Last().units;
        }

        public List<District> GetNewDistricts(LevelData levelData)
        {
            // Stage is 1-based, so stage 1 reads the first entry; districts are matched by bounds
            // id and kept in CityArea order.
            var stageDistricts = levelData.neighboursData.stagesDistricts[levelData.stage - 1];
            List<District> newDistricts = new List<District>();
            for (int i = 0; i < GameManager.instance.CityArea.Districts.Count; i++)
            {
                if (stageDistricts.Contains(GameManager.instance.CityArea.Districts[i].DistrictBounds.id))
                {
                    newDistricts.Add(GameManager.instance.CityArea.Districts[i]);
                }
            }

            return newDistricts;
        }


        /// <summary>
        /// Squads from explicit vehicle ids are added with no district.
        /// </summary>
        public void GenerateSquads(LevelData levelData, string[] vehicleIds)
        {
            foreach (var vehicleId in vehicleIds)
            {
                LevelDataHelper.AddSquad(GenerateRandom(levelData, vehicleId), null);
            }
        }

        public Squad GenerateRandom(LevelData levelData, ManagementObject.ObjectType objectType)
        {
            var availVehicles = GetVehiclesSet(levelData, objectType);
            return GenerateRandom(levelData, availVehicles, objectType);
        }

        /// <summary>
        /// The pick is weighted by each vehicle type's SpawnChance; when it yields null no squad is
        /// built and null is returned.
        /// </summary>
        public Squad GenerateRandom(LevelData levelData, WeightedSet<VehicleInstance> availVehicles,
            ManagementObject.ObjectType objectType)
        {
            VehicleInstance randomVi = availVehicles.RandomElement();
            if (randomVi == null)
            {
                return null;
            }

            return GenerateRandomGenericSquad(levelData, randomVi.ofTypeId, MemberCtor(objectType));
        }

        public Squad GenerateRandom(LevelData levelData, string vehicleType, ManagementObject.ObjectType objectType)
        {
            return GenerateRandomGenericSquad(levelData, vehicleType, MemberCtor(objectType));
        }

        /// <summary>
        /// Takes the crew type from the vehicle's own object type rather than from the caller.
        /// </summary>
        public Squad GenerateRandom(LevelData levelData, string vehicleId)
        {
            var newVehicle = new VehicleInstance(vehicleId);
            var ctor = MemberCtor(newVehicle.VehicleType.Type);
            return GenerateRandomGenericSquad(levelData, vehicleId, ctor);
        }

        private WeightedSet<VehicleInstance> GetVehiclesSet(LevelData levelData, ManagementObject.ObjectType objectType)
        {
            // Only unlocked vehicles of the requested object type are candidates.
            var availVehicles =
                new WeightedSet<VehicleInstance>(levelData.progressData.unlockedVehicles
                    .Where(v => v.VehicleType.Type == objectType), vi => { return vi.VehicleType.SpawnChance; });
            return availVehicles;
        }

        private List<VehicleType> GetAvailableVehiclesToAdd(LevelData levelData, CityArea cityArea)
        {
            var result = new List<VehicleType>();

            // Thresholds qualify when the city's career points reach them and they are not yet in
            // careerPointsVehiclesUsed: with 120 points, thresholds 0, 100 and 200, and 0 already
            // used, only 100 is granted.
            var points = Singleton<Config>.instance.devConfig.game.vehicleAssigmentPerCareerPoints.vehiclePerCareerPoints
                .Where(v => cityArea.CareerPoints >= v.careerPointsRequired &&
                            !levelData.careerPointsVehiclesUsed.Contains(v.careerPointsRequired));

            foreach (var vehiclePerCareer in points)
            {
                // Recording the threshold and paying its money bonus are side effects of this
                // query, so a second call grants nothing for the same threshold.
                levelData.careerPointsVehiclesUsed.Add(vehiclePerCareer.careerPointsRequired);

                levelData.Money += vehiclePerCareer.moneyBonus;

                foreach (var vehicleId in vehiclePerCareer.vehicleToAdd)
                {
                    var vehicle = GameContent.instance.GetAllVehicles().FirstOrDefault(v => v.Id.Equals(vehicleId));
                    if (vehicle == null)
                    {
                        // Unknown ids are logged and skipped, so the result may hold fewer
                        // vehicles than configured.
                        Debug.LogErrorFormat("Couldn't found vehicle type with id {0}", vehicleId);
                        continue;
                    }

                    result.Add(vehicle);
                }
            }

            // Sorting by object type groups vehicles of one service together before they are dealt
            // out.
            return result.OrderBy(v => v.Type).ToList();
        }

        /// <summary>
        /// Object types other than police, medical, fire and army map to null.
        /// </summary>
        private Func<TeamMember> MemberCtor(ManagementObject.ObjectType squadType)
        {
            return squadType switch
            {
                ManagementObject.ObjectType.POLICE => (() => new Policeman()),
                ManagementObject.ObjectType.MEDICAL => (() => new Medic()),
                ManagementObject.ObjectType.FIRE => (() => new Fireman()),
                ManagementObject.ObjectType.ARMY => (() => new Soldier()),
                _ => null
            };
        }

        private Squad GenerateRandomGenericSquad(LevelData levelData, string vehicleId, Func<TeamMember> ctor)
        {
            var newVehicle = new VehicleInstance(vehicleId);
            var newSquad = new Squad(LevelDataHelper.GenerateSquadId(levelData)) { vehicle = newVehicle };

            // Members are built lazily: the constructor runs once per seat when CreateSquad
            // enumerates the sequence, each with a fresh PersonDetails builder.
            var newMembers = Enumerable.Range(0, newVehicle.VehicleType.TeammembersSeats).Select(_ =>
            {
                var teamMember = ctor();
                teamMember.InitNew(new PersonDetails.Builder());
                return teamMember;
            });

            return CreateSquad(levelData, newVehicle, newMembers);
        }

        /// <summary>
        /// Links both directions: each member points to the squad, and the vehicle is assigned to
        /// it after all members are added.
        /// </summary>
        private Squad CreateSquad(LevelData levelData, VehicleInstance newVehicle, IEnumerable<TeamMember> members)
        {
            var newSquad = new Squad(LevelDataHelper.GenerateSquadId(levelData)) { vehicle = newVehicle };
            foreach (var teamMember in members)
            {
                newSquad.members.Add(teamMember);
                teamMember.assignedSquad = newSquad;
            }

            newVehicle.AssignSquad(newSquad);
            return newSquad;
        }
    }
}
