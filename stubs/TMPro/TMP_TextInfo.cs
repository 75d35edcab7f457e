// Stand-in for TMPro's TMP_TextInfo: counts of the text's visible characters and lines, filled by ForceMeshUpdate.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
    }
}
