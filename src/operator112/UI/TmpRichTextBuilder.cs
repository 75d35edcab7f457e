/*
 * Fluent builder that wraps a string in TextMesh Pro rich-text tags. Each call wraps the whole
 * current text, so later calls become outer tags; e.g. new
 * TmpRichTextBuilder("Hi").ChangeToBold().ChangeColor("FF0000").GetResult() gives
 * <color=#FF0000><b>Hi</b></color>.
 */
namespace com.drarezo.operator112.UI
{
    public class TmpRichTextBuilder
    {
        private string text;

        public TmpRichTextBuilder(string text)
        {
            this.text = text;
        }
        
        public string GetResult()
        {
            return text;
        }

        public TmpRichTextBuilder ChangeToBold()
        {
            text = $"<b>{text}</b>";
            return this;
        }
        
        /// <summary>
        /// size is a percentage of the current font size.
        /// </summary>
        public TmpRichTextBuilder ChangeSize(int size)
        {
            text = $"<size={size}%>{text}</size>";
            return this;
        }
        
        public TmpRichTextBuilder ChangeLineAlignment(string align)
        {
            text = $"<align={align}>{text}</align>";
            return this;
        }
        /// <summary>
        /// color takes hex digits without the leading #, which is added here.
        /// </summary>
        public TmpRichTextBuilder ChangeColor(string color)
        {
            text = $"<color=#{color}>{text}</color>";
            return this;
        }
        
        public TmpRichTextBuilder ChangePosition(int pos)
        {
            text = $"<pos={pos}%>{text}</pos>";
            return this;
        }
        
        /// <summary>
        /// Prepends a space tag in em units with no closing tag, so only the start of the text
        /// shifts.
        /// </summary>
        public TmpRichTextBuilder AddSpace(int amount)
        {
            text = $"<space={amount}em>{text}";
            return this;
        }

        public TmpRichTextBuilder AddVerticalOffSet(float offset)
        {
            text = $"<voffset={offset}em>{text}</voffset>";
            return this;
        }
        

        public TmpRichTextBuilder SupText()
        {
            text = $"<sup>{text}</sup>";
            return this;
        }

        public TmpRichTextBuilder SubText()
        {
            text = $"<sub>{text}</sub>";
            return this;
        }
    }
}
