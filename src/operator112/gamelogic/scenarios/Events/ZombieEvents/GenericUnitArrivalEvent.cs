/*
 * Brings predefined squads into the city as a scenario event. InitParams reads a "units" parameter
 * holding XML for a list of PredefinedSquad and a "call" id. When answerCalls is set, the call is
 * started and the units are created once it starts; otherwise they are created at once. Every
 * squad starts at one shared border-road spawn point and is sent toward a POI of its unit's type,
 * and the UI units list is refreshed afterward. StartEvent does nothing, so all the work starts
 * from InitParams.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using com.drarezo.operator112;
using com.drarezo.worldmaker.data;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using com.drarezo.utilities.extensions;
using System.IO;
using System.Xml;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents
{
	[System.Serializable]
    public class GenericUnitArrivalEvent : ScenarioEvent
    {
        /// <summary>
        /// Stays null until "units" parses; CreateUnits does nothing while it is null.
        /// </summary>
        private List<PredefinedSquad> squads;
        private string call;

        public GenericUnitArrivalEvent(string eventId, string callId = null) : base(eventId, callId)
        {
        }

        public override void StartEvent()
        {
        }

        public override bool CheckPrerequisites()
        {
            return base.CheckPrerequisites();
        }

        public override ScenarioEvent InitParams(EventParam[] customParams)
        {

            SetParams(customParams);
            // SetParams runs first, so call and squads are set before either path uses them.
            if (answerCalls)
            {
                EnqueueEvent(new StartCallEventAction(call, planedAnswered, firstConversationElementId: "1", onCallStarted: CreateUnits));
            }
            else
	        {
                CreateUnits();
	        }

            return base.InitParams(customParams);
        }


        private void SetParams(EventParam[] customParams)
        {
            foreach (var param in customParams)
            {
                switch (param.name)
                {
                    case "units":
                        DeserializeUnits(param);
                        break;

                    case "call":
                        call = param.value;
                        break;
                }
            }
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so input carrying a DTD fails to
        /// parse. Any failure is logged and leaves squads with its previous value.
        /// </summary>
        private void DeserializeUnits(EventParam customParams)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<PredefinedSquad>));
                using (TextReader reader = new StringReader(customParams.value))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    this.squads = (List<PredefinedSquad>)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to parse units for GenericUnitArrivalEvent " + e);
            }
        }

        public void CreateUnits()
        {
            if (squads != null)
            {
                Vector3 position = GetUnitPosition();
                foreach (PredefinedSquad squad in squads)
                {
                    CreateUnit(squad, position);
                }
                GameManager.instance.InGameUI.UpdateUnitsList(GameManager.instance.unitList);
            }
        }

        /// <summary>
        /// AssignedToPlace starts as the spawn point and is replaced by the target POI's position
        /// when one is found and is not unknown. The go-to task is put ahead of the unit's other
        /// tasks and the camera is centred on the unit; a squad without a unit is only added.
        /// </summary>
        public void CreateUnit(PredefinedSquad predefinedSquad, Vector3 position)
        {
            Squad squad = new SquadFactory().CreateFromPredefined(predefinedSquad);
            squad.AssignedToPlace = position;
            LevelDataHelper.AddSquad(squad);
            if (squad.unit != null)
            {
                squad.unit.TryEnqueueTaskAsFirst(new GoToPOITask(squad.unit, squad.unit.GetPoiType()));
                GameManager.instance.IncidentSpawner.CenterCameraOnIncidentUnit(squad.unit);

                var targetPOI = GameManager.instance.CityArea.GetPoiOfType(squad.unit.GetPoiType());
                if (targetPOI != null && !targetPOI.unknown)
                {
                    squad.AssignedToPlace = targetPOI.position;
                }
            }
        }

        /// <summary>
        /// Falls back to the map centre, with y dropped, when the border-road spawn point is
        /// unknown.
        /// </summary>
        public Vector3 GetUnitPosition()
        {
            var poiSpawnPoint = GameManager.instance.CityArea.GetSpawnpointOfType(PoiType.BORDER_ROAD);
            if (poiSpawnPoint.unknown)
            {
                return GameManager.instance.CityArea.MapCenterPoint.ToVector3WithoutY();
            }
            return poiSpawnPoint.position;
        }
    }
}
