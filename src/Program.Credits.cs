using com.drarezo.operator112.credits;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildCredits()
        {
            Root("EventSystem").AddComponent<EventSystem>();
            Blanks(Root("Credits").AddComponent<Credits>());
        }
    }
}
