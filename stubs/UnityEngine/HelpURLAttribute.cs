// Stand-in for UnityEngine's HelpURLAttribute: the documentation link of a class in the editor.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HelpURLAttribute : System.Attribute
    {
        public string URL { get; }

        public HelpURLAttribute(string url)
        {
            URL = url;
        }
    }
}
