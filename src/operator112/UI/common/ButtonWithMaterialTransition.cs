/*
 * Extends Unity's Button so that each selection state swaps the material on the MaskableGraphic of
 * the same GameObject. Because the override does not call the base, this replaces Button's own
 * colour or sprite transition. DoStateTransition maps the state to one of the four public
 * materials and falls back to normalMaterial. OnPointerExit restores the normal or disabled
 * material when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.common
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class ButtonWithMaterialTransition : Button
    {
        private MaskableGraphic materialTransitionTarget;
        public Material normalMaterial;
        public Material highlightedMaterial;
        public Material pressedMaterial;
        public Material disabledMaterial;

        protected override void Awake()
        {
            base.Awake();
            GetMaskableGraphic();
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            Material desiredMaterial = GetMaterialForState(state);
            // The graphic is looked up lazily here as well, so the transition works whichever of
            // Awake or DoStateTransition runs first.
            GetMaskableGraphic();
            materialTransitionTarget.material = desiredMaterial ?? normalMaterial;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            GetMaskableGraphic();
            // The material is chosen from interactable rather than from the selection state, so
            // leaving the pointer always ends on either the normal or the disabled material.
            materialTransitionTarget.material = interactable ? normalMaterial : disabledMaterial;
        }

        private void GetMaskableGraphic()
        {
            if (materialTransitionTarget != null)
                return;

            materialTransitionTarget = GetComponent<MaskableGraphic>();
        }

        private Material GetMaterialForState(SelectionState state)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    return normalMaterial;
                case SelectionState.Highlighted:
                    return highlightedMaterial;
                case SelectionState.Pressed:
                    return pressedMaterial;
                case SelectionState.Disabled:
                    return disabledMaterial;
                // Any other state returns null, which DoStateTransition replaces with
                // normalMaterial.
                default:
                    Debug.LogWarning("Unsupported button state " + state, this);
                    return null;
            }
        }
    }
}
