/*
 * Mesh effect that tints each UI vertex between two colours along a direction set by m_angle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.visual.texteffects
{
    [AddComponentMenu("UI/Effects/Text Gradient")]
    public class UITextGradient : BaseMeshEffect
    {
        [Range(-180, 180)]
        public float m_angle = 0f;
        public Color m_color1 = Color.white;
        public Color m_color2 = Color.white;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!enabled)
                return;

            var rectTransform = graphic.rectTransform;
            var rect = rectTransform.rect;
            var dir = UIGradientUtils.RotationDir(m_angle);

            // A unit rect is used, so each vertex's gradient position comes from the fixed corner
            // table, not from its real position in the graphic.
            var localPositionMatrix = UIGradientUtils.LocalPositionMatrix(new Rect(0, 0, 1, 1), dir);

            UIVertex vertex = default(UIVertex);
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                // i % 4 treats vertices as quads and picks the corner for each vertex in turn.
                var position = UIGradientUtils.VerticePositions[i % 4];
                var localPosition = localPositionMatrix * position;
                // Multiplies the existing colour, so two white colours leave the mesh unchanged; a
                // localPosition.y of 0 gives m_color2 and 1 gives m_color1.
                vertex.color = vertex.color * Color.Lerp(m_color2, m_color1, localPosition.y);

                vh.SetUIVertex(vertex, i);
            }
        }

    }
}
