/*
 * Places shop item objects into one of three panel sections (reserve, shop or custom) through a
 * shared reparenting step.
 */
using com.drarezo.operator112.gamelogic;
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    /// <summary>
    /// Used for buying more squads, vehicles, etc
    /// </summary>
    public class ShopPanel : MonoBehaviour
    {
        public Transform ReserveSection;
        public Transform ShopSection;
        public Transform CustomSection;

        public void AddToReserve(GameObject item)
        {
            AddTo(item, ReserveSection);
        }

        public void AddToShop(GameObject item)
        {
            AddTo(item, ShopSection);
        }

        public void AddToCustom(GameObject item)
        {
            AddTo(item, CustomSection);
        }

        private void AddTo(GameObject item, Transform section)
        {
            // Passing false keeps the item's local layout values rather than its world position,
            // and the scale is then reset to one so it matches the section.
            item.transform.SetParent(section, false);
            item.transform.localScale = Vector3.one;
        }
    }
}
