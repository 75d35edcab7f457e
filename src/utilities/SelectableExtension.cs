/*
 * Mirrors a Selectable's colour block onto extra graphics: normal or disabled colour when
 * interactability changes, highlighted and normal colours on pointer enter and exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.utilities
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableExtension : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Graphic[] transitionGraphics;

        private Selectable selectable;
        private bool lastIsInteractable;

        private void Awake()
        {
            selectable = GetComponent<Selectable>();
            // Capturing the state here means graphics keep their authored colour until
            // interactability first changes.
            lastIsInteractable = selectable.IsInteractable();
        }

        /// <summary>
        /// Runs every frame, but SetGraphicColor only writes when the interactable state differs
        /// from the last one applied.
        /// </summary>
        private void LateUpdate()
        {
            var colorBlock = selectable.colors;
            SetGraphicColor(selectable.IsInteractable() ? colorBlock.normalColor : colorBlock.disabledColor);
        }

        private void SetGraphicColor(Color color)
        {
            if (selectable.IsInteractable() == lastIsInteractable)
            {
                return;
            }

            lastIsInteractable = selectable.IsInteractable();

            foreach (var graph in transitionGraphics)
            {
                graph.color = color;
            }
        }

        /// <summary>
        /// Pointer events are ignored while not interactable, so a disabled control keeps its
        /// disabled colour on hover.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!selectable.IsInteractable())
            {
                return;
            }

            foreach (var graph in transitionGraphics)
            {
                graph.color = selectable.colors.highlightedColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!selectable.IsInteractable())
            {
                return;
            }

            foreach (var graph in transitionGraphics)
            {
                graph.color = selectable.colors.normalColor;
            }
        }
    }
}
