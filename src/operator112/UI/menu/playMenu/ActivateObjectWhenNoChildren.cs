/*
 * Keeps the target object active only while this transform has no children, checking at Start and
 * again on Unity's OnTransformChildrenChanged message.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class ActivateObjectWhenNoChildren : MonoBehaviour
    {
        [SerializeField]
        private GameObject gameObjectToActivate;

        private void Start()
        {
            gameObjectToActivate.SetActive(transform.childCount == 0);
        }

        void OnTransformChildrenChanged()
        {
            gameObjectToActivate.SetActive(transform.childCount == 0);
        }
    }
}
