/*
 * Swaps every listed graphic to the hover material on enter and back to the regular one on exit.
 */
using com.drarezo.operator112.managers;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    public class SwapGradientOnHover : ActionOnHover
    {
        public MaskableGraphic[] graphics;
        public Material regularGradient;
        public Material hoverGradient;
        public bool useOnDisable;

        /// <summary>
        /// With useOnDisable set, disabling also restores the regular material, so an element
        /// hidden while hovered reappears unhovered.
        /// </summary>
        void OnDisable()
        {
            if (!useOnDisable)
            {
                return;
            }
            foreach (var graph in graphics)
            {
                graph.material = regularGradient;
            }
        }

        protected override void OnEnterAction()
        {
            foreach (var graph in graphics)
            {
                graph.material = hoverGradient;
            }
        }

        protected override void OnExitAction()
        {
            foreach (var graph in graphics)
            {
                graph.material = regularGradient;
            }
        }
    }
}
