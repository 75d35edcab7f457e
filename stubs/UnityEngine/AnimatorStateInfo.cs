// Stand-in for UnityEngine's AnimatorStateInfo: the state an Animator stands in and how far it has played (states last one second).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }
        public float length => 1f;

        public bool IsName(string name) => this.name != null && (name == this.name || name == "Base Layer." + this.name);
    }
}
