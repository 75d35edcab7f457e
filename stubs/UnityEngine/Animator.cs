// Stand-in for UnityEngine's Animator: a parameter store (by name or StringToHash) and the current state, moved by Play; the controller's children shown while a bool is set.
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
            if (runtimeAnimatorController != null)
                foreach (var shown in runtimeAnimatorController.shownWhile)
                    transform.Find(shown.Key)?.gameObject.SetActive(GetBool(shown.Value));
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
        /// <summary>
        /// A trigger set here stays set, and GetBool reads it as true, until Rebind; in Unity a
        /// transition that uses a trigger resets it.
        /// </summary>
        public void SetTrigger(int id) => triggers.Add(id);

        public void Play(string stateName) => Play(stateName, -1, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            // The layer is ignored, and normalizedTime is taken as seconds already played; in
            // Unity it is a fraction of the state's length.
            stateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public void Rebind()
        {
            parameters.Clear();
            triggers.Clear();
            state = null;
            stateStart = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state, (Time.time - stateStart) * speed);
        }
    }
}
