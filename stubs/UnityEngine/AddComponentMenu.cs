// Stand-in for UnityEngine's AddComponentMenu attribute: the editor menu path of a component.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class AddComponentMenu : System.Attribute
    {
        public string componentMenu { get; }

        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }
    }
}
