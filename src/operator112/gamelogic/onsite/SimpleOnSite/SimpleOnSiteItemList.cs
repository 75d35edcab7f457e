/*
 * Lists onsite items using the "SimpleOnSiteItemTag" prefab. GetItemTags inverts the element map
 * into item-to-tag pairs for drawing lines.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteItemList : ListView<OnsiteItemObject, SimpleOnSiteItemTag>
    {
        public SimpleOnSiteItemList()
        {
            PrefabName = "SimpleOnSiteItemTag";
        }

        public Dictionary<OnsiteItemObject, SimpleOnSiteItemTag> GetItemTags()
        {
            var itemTags = new Dictionary<OnsiteItemObject, SimpleOnSiteItemTag>();
            // Dictionary.Add throws if two tags return the same item.
            foreach (var tag in elementsMap.Values)
            {
                itemTags.Add(tag.GetItem(), tag);
            }

            return itemTags;
        }
    }
}
