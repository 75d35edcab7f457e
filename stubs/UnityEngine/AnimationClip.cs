// Stand-in for UnityEngine's AnimationClip: keeps the curves set on it; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();

        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            curves[relativePath + "/" + type?.Name + "." + propertyName] = curve;
        }
    }
}
