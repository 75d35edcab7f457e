/*
 * Onsite scene item for an injured incident record. The constructor stores the typed record, and
 * onsiteInjured stays unassigned here.
 */
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite {
    public class InjuredObject : OnsiteItemObject {
        public IncidentInjured injured;
        public OnsiteInjured onsiteInjured;
        
        public InjuredObject( IncidentInjured injured, OnsiteScene onsiteScene, GameObject go) : base(injured,onsiteScene,go) {
	        this.injured = injured;
        }
    }
}
