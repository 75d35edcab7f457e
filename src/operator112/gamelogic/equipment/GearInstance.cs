/*
 * An owned gear item. It stores its gear type id and resolves the GearType lazily from
 * GameContent, caching it outside serialization. It also records the team member it is assigned
 * to. Bonus and weapon queries go to the type's equipment list.
 */
using System.Linq;
using FullSerializer;
using System.Xml.Serialization;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.gamelogic.equipment
{
    public class GearInstance : Resource<GearType>
    {

        [fsIgnore]
        private GearType gearType;
        public TeamMember assignedTo;

        public GearInstance()
        {
        }

        /// <summary>
        /// The type is looked up here only to read its Id back. The cache is not filled, so the
        /// GearType getter looks it up again on first use.
        /// </summary>
        public GearInstance(string id) : this(Singleton<GameContent>.instance.GetGearTypeById(id))
        {
        }

        public GearInstance(GearType type)
        {
            ofTypeId = type.Id;
        }

        public GearType GearType
        {
            get
            {
                if (gearType == null)
                {
                    gearType = Singleton<GameContent>.instance.GetGearTypeById(ofTypeId);
                }
                return gearType;
            }
        }

        /// <summary>
        /// Matches against the equipment ids stored in the type's list.
        /// </summary>
        public bool HasEquipmentWithId(string id)
        {
            return GearType.EquipmentList.Any(e => e.ofTypeId == id);
        }

        public float SumBonus(EquipmentBonus bonus)
        {
            return GearType.SumBonus(bonus);
        }

        public EquipmentInstance GetBestWeapon()
        {
            // Picks the equipment whose type scores highest by OnsiteLogic.WeaponStat. It takes
            // the first item AnyMaxBy yields, or null when it yields none.
            return GearType.EquipmentList.AnyMaxBy(w => OnsiteLogic.WeaponStat(w.EquipmentType)).FirstOrDefault();
        }
    }
}
