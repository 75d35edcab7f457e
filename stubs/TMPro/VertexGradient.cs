// Stand-in for TMPro's VertexGradient: the four corner colours of a TMP text.
using UnityEngine;

namespace TMPro
{
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }
    }
}
