/*
 * Coroutine-based incident production, either at random or by ID. Each instance is delivered
 * through a response holder rather than as a return value. The interface also covers popularity
 * updates, teardown, and a per-ID check of whether an incident can spawn.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents.generator {
    public interface IIncidentGenerator {
        IEnumerator NewRandomIncident(CoroutineResponse<IncidentInstance> resultInstance);
        IEnumerator NewIncidentByID(string id, CoroutineResponse<IncidentInstance> resultInstance);
        void UpdatePopularity();
        void Deinit();
        bool CanSpawnIncident(string id);
    }
}
