/*
 * Base for list rows that are bound to one data element of type E. UpdateElement binds an element
 * to an empty row, running OnSetupElementData, and refreshes the row through the abstract
 * UpdateElementData while the same element stays bound. DespawnElement runs the despawn hook and
 * clears the binding so a pooled row can be bound again. ClickableListElement adds a button that
 * calls ButtonAction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.UI.common
{

    public abstract class ListElement<E> : MonoBehaviour
    {
        [System.NonSerialized]
        public E Element = default(E);

        public int listViewIndex;

        /// <summary>
        /// The owning list view, set by ListView when it creates the row.
        /// </summary>
        public ListViewAbstract Parent { get; set; }

        public void UpdateElement(E element)
        {
            if (element == null)
            {
                Debug.LogError("1 UpdateElement why element is null");

            }
            // Binding only happens on an empty row. Passing a different element to an already
            // bound row matches neither branch, so nothing is refreshed.
            if (Element == null)
            {
                Element = element;
                OnSetupElementData();

                if (element != null)
                {
                    UpdateElementData(element);
                }
                else
                {
                    Debug.LogError("UpdateElement why element is null");
                }
            }
            if (EqualityComparer<E>.Default.Equals(Element, element))
            {
                if (element != null)
                {
                    UpdateElementData(element);
                }
                else
                {
                    Debug.LogError("2 UpdateElement why element is null");
                }
            }
        }


        public void DespawnElement()
        {
            OnDespawnElementData();
            // Clearing Element lets the next UpdateElement bind a new element.
            Element = default(E);
        }

        protected virtual void OnDespawnElementData()
        {
        }

        protected virtual void OnSetupElementData()
        {
        }

        protected virtual void OnDestroy()
        {
            // Runs the same hook as despawning, so subclass cleanup also happens when a row is
            // destroyed without being despawned first.
            OnDespawnElementData();
        }

        /// <summary>
        /// used when we need ListElement to have custom size
        /// </summary>
        /// <returns>size returned is custom Y axis only</returns>
        public virtual float GetCustomSizeY()
        {
            Debug.LogWarning("GetCustomSizeY vase return 0");
            return 0.0f;
        }

        protected abstract void UpdateElementData(E element);
    }


    public abstract class ClickableListElement<E> : ListElement<E>
    {
        public UnityEngine.UI.Button button;
        public ButtonInteractableChange buttonInteractableChange;

        /// <summary>
        /// Subclasses that override Start must call base.Start, or the button is never wired to
        /// ButtonAction.
        /// </summary>
        protected virtual void Start()
        {
            utils.ButtonAssignment.Assign(button, ButtonAction, utils.ClickType.NORMAL);
        }

        protected virtual void ButtonAction()
        {

        }
    }
}
