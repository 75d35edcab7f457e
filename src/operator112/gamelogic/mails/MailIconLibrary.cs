/*
 * Serializable asset holding custom mail icon sprites and one background sprite, with icons looked
 * up by sprite name.
 */
namespace com.drarezo.operator112.gamelogic.mails
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [CreateAssetMenu(fileName = "MailIconLibrary", menuName = "ScriptableObjects/MailIconLibrary")]
    public class MailIconLibrary : ScriptableObject
    {
        [SerializeField]
        private List<Sprite> customMailIcons;

        [SerializeField]
        private Sprite background;
        public Sprite GetMailIconById(string id)
        {
            // Returns the first sprite whose name equals the id exactly, or null when none does.
            return customMailIcons.Count(m => m.name.Equals(id)) <= 0 ? null : customMailIcons.First(m => m.name.Equals(id));
        }

        public Sprite GetBackground()
        {
            return background;
        }
    }
}
