/*
 * Holds one skill entry for display: a name, optionally made bold through TmpRichTextBuilder, plus
 * a value, its maximum and a numeric format string. The name-only constructor sets displayOnlyName
 * and leaves value and maxValue at zero.
 */
using com.drarezo.operator112.UI;

namespace com.drarezo.operator112.gamelogic
{
    /// <summary>
    /// Container class for user skill.
    /// </summary>
    public class Skill
    {
        /// <summary>
        /// Skill name. Pass true to useBoldName if you need skill name with bold typeFace
        /// </summary>
        public string name;

        public float value;
        public float maxValue;
        public readonly bool displayOnlyName;

        public string format = "{0:0.00}";

        public Skill(string name, float value, float maxValue = 1f, bool useBoldName = false, string format = null)
        {
            this.name = useBoldName ? new TmpRichTextBuilder(name).ChangeToBold().GetResult() : name;
            this.value = value;
            this.maxValue = maxValue;

            // Clamps only from above: value 1.3 with maxValue 1 becomes 1, while a value below
            // zero is kept.
            CorrectValue();

            if (format != null)
            {
                this.format = format;
            }
        }

        public Skill(string name, bool useBoldName = true)
        {
            this.name = useBoldName ? new TmpRichTextBuilder(name).ChangeToBold().GetResult() : name;
            displayOnlyName = true;
        }

        private void CorrectValue()
        {
            if (value > maxValue)
            {
                value = maxValue;
            }
        }
    }
}
