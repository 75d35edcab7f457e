// Stand-in for Cinemachine's CinemachineVirtualCamera: priority, lens and its pipeline components (kept on the camera's object); nothing moves a real camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
        public LensSettings m_Lens = LensSettings.Default;

        public int Priority { get => m_Priority; set => m_Priority = value; }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T existing = GetComponent<T>();
            return existing != null ? existing : gameObject.AddComponent<T>();
        }
    }
}
