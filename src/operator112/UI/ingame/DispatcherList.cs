/*
 * A dispatcher list built from the "DispatcherLabel" prefab. SetLabelDistrictInfo reaches only
 * labels already present, so call it after filling the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.UI.ingame
{
    public class DispatcherList : ListView<Dispatcher, DispatcherLabel>
    {
        public DistrictInfo districtInfo;

        public DispatcherList()
        {
            this.PrefabName = "DispatcherLabel";
        }

        public void SetLabelDistrictInfo()
        {
            foreach (KeyValuePair<Dispatcher, DispatcherLabel> pair in this.elementsMap)
            {
                pair.Value.SetDistrictInfo(districtInfo);
            }
        }
    }
}
