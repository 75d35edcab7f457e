/*
 * Invokes OnActivate each time the object is enabled, then deactivates its parent and itself, so
 * it needs a parent and must be re-enabled to fire again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace com.drarezo.utilities.visual
{
    public class TimelineActivator : MonoBehaviour
    {
        public UnityEvent OnActivate;
        void OnEnable()
        {
            Debug.LogFormat("{0} trigger called", this.gameObject.name);
            if (this.OnActivate != null)
            {
                this.OnActivate.Invoke();
            }
            this.transform.parent.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }
    }
}
