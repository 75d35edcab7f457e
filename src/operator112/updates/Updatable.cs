/*
 * Base for components driven by UpdateSystem: enabling queues the object for registration,
 * disabling queues its removal, and subclasses supply CustomUpdate and their category.
 */
using com.drarezo.operator112.gamelogic;
using UnityEngine;

namespace com.drarezo.operator112.updates
{
    public abstract class Updatable : MonoBehaviour, IUpdatable
    {
        public virtual void OnEnable()
        {
            UpdateSystem.AddUpdateable(this);
        }

        public virtual void OnDisable()
        {
            UpdateSystem.RemoveUpdateable(this);
        }

        #region IUpdatable implementation

        public abstract void CustomUpdate();
        public abstract UpdateCategory GetUpdateCategory();

        #endregion
    }
}
