using com.drarezo.operator112.animation;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildCutScenes()
        {
            Blanks(Root("Cutscenes").AddComponent<Cutscenes>());
        }
    }
}
