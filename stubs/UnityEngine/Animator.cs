// Stand-in for UnityEngine's Animator: a parameter store (by name or StringToHash) and the current state, moved by Play and by the controller's simple transitions.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> triggers = new HashSet<int>();
        string state;
        float stateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        void Set(int id, object value)
        {
            parameters[id] = value;
            ApplyTransitions();
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id) || triggers.Contains(id);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { triggers.Add(id); ApplyTransitions(); }

        public void Play(string stateName) => Play(stateName, -1, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public void Rebind()
        {
            parameters.Clear();
            triggers.Clear();
            state = runtimeAnimatorController != null ? runtimeAnimatorController.defaultState : null;
            stateStart = Time.time;
            ApplyTransitions();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            ApplyTransitions();
            if (state == null && runtimeAnimatorController != null && runtimeAnimatorController.defaultState != null) Play(runtimeAnimatorController.defaultState);
            return new AnimatorStateInfo(state, (Time.time - stateStart) * speed);
        }

        void ApplyTransitions()
        {
            if (runtimeAnimatorController == null || !enabled) return;
            foreach (var t in runtimeAnimatorController.transitions)
            {
                int id = StringToHash(t.parameter);
                bool isTrigger = triggers.Contains(id);
                if (t.state == state || !(isTrigger || Equals(Get<object>(id), t.value))) continue;
                if (isTrigger) triggers.Remove(id);
                Play(t.state);
                return;
            }
        }
    }
}
