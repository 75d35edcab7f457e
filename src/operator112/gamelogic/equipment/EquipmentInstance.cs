/*
 * Refers to an equipment type only by its id. The full EquipmentType is looked up in GameContent
 * on first access and cached in a field the serializer skips, so only the id is saved.
 */
using com.drarezo.operator112.gamelogic.content;
using FullSerializer;
namespace com.drarezo.operator112.gamelogic.equipment
{
    public class EquipmentInstance : Resource<EquipmentType>
    {
        [fsIgnore]
        private EquipmentType equipmentType;
        
        public EquipmentInstance()
        {
        }

        public EquipmentInstance(string id)
        {
            ofTypeId = id;
        }

        public EquipmentType EquipmentType
        {
            get
            {
                // The lookup runs once per instance; after that the cached type is returned.
                if (equipmentType == null)
                {
                    equipmentType = Singleton<GameContent>.instance.GetEquipmentTypeById(ofTypeId);
                }
                return equipmentType;
            }
        }
        
    }
}
