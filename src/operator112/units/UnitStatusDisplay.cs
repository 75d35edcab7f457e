/*
 * Swaps a sprite renderer's image to the icon that the assigned UnitStatusSprites set returns for
 * a status; each status change must be pushed in through UnitStatusChanged.
 */
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units.unitStates;
using UnityEngine;

namespace com.drarezo.operator112.units
{
    public class UnitStatusDisplay : MonoBehaviour
    {
        public UnitStatusSprites unitStatusSprites;
        public SpriteRenderer iconSprite;

        public void UnitStatusChanged(UnitStatusType statusType)
        {
            Sprite newSprite = unitStatusSprites.GetIconForStatus(statusType);
            this.iconSprite.sprite = newSprite;
        }
    }
}
