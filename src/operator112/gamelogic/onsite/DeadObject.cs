/*
 * Onsite scene item for a dead incident record, keeping a typed reference beside the one passed to
 * the base.
 */
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite {
    public class DeadObject : OnsiteItemObject {
        public IncidentDead dead;
        
        public DeadObject( IncidentDead dead, OnsiteScene onsiteScene, GameObject go) : base(dead,onsiteScene,go) {
            this.dead = dead;
        }
    }
}
