/*
 * Draws a circle with the Vectrosity VectorLine library as a child of this object. The line is
 * built once and redrawn each time the object is enabled.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public class RadiusLineDrawer : MonoBehaviour
    {
        [SerializeField] private Texture texture;
        [SerializeField] private Color color;
        private VectorLine radius;

        private void Awake()
        {
            SetLine();
        }

        /// <summary>
        /// Creates the line only once, so repeated calls keep the existing line. Awake calls it,
        /// and Unity runs Awake before OnEnable, so the line exists when OnEnable draws it.
        /// </summary>
        public void SetLine()
        {
            if (radius == null)
            {
                radius = new VectorLine("radius", new List<Vector3>(100), 4.0f);
                radius.texture = texture;
                radius.color = color;
            }
        }

        private void OnEnable()
        {
            // Unit circle around the origin, facing up, with 50 segments; the 0.6 scale on x and z
            // below sets its shown size.
            radius.MakeCircle(Vector3.zero, Vector3.up, 1, 50);
            radius.SetWidth(4f);
            radius.Draw3D();
            radius.rectTransform.SetParent(transform);
            radius.rectTransform.localScale = new Vector3(0.6f, 1f, 0.6f);
        }

        private void OnDestroy()
        {
            // Destroy with ref also clears the field.
            VectorLine.Destroy(ref radius);
        }
    }
}
