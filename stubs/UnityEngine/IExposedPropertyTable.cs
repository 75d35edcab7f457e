// Stand-in for UnityEngine's IExposedPropertyTable: resolves exposed references (a PlayableDirector is one).
namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
        void SetReferenceValue(string id, Object value);
        Object GetReferenceValue(string id, out bool idValid);
    }
}
