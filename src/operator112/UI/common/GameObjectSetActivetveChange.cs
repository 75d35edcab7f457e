/*
 * Shows gameObjectToChange only while not blocking, reading the blocking state after the base
 * class's SetBlocking has handled the request.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.common
{
    public class GameObjectSetActivetveChange : BlockingForReason
    {
        [SerializeField]
        private GameObject gameObjectToChange;

        public override void SetBlocking(bool _blocking, EButtonInteractableReson reason)
        {
            base.SetBlocking(_blocking, reason);

            gameObjectToChange.gameObject.SetActive(!blocking);
        }
    }

}
