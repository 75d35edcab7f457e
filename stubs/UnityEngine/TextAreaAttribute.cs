// Stand-in for UnityEngine's TextAreaAttribute: a multi-line inspector box for a string field.
namespace UnityEngine
{
    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public readonly int minLines;
        public readonly int maxLines;

        public TextAreaAttribute(int minLines, int maxLines)
        {
            this.minLines = minLines;
            this.maxLines = maxLines;
        }
    }
}
