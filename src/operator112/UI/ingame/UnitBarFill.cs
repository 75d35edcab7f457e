/*
 * One bar cell made of background, fill and frame sprites. The fill's width follows a fraction of
 * the background width minus a fixed inset of 0.18.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    public class UnitBarFill : MonoBehaviour
    {

        const float fillSizeChange = .18f;

        [SerializeField]
        private SpriteRenderer background;

        [SerializeField]
        private SpriteRenderer fill;

        [SerializeField]
        private SpriteRenderer frame;

        public void SetSize(Vector2 size)
        {
            background.size = size;
            frame.size = size;
            // The fill width shrinks by 0.18 from its own current width, not from size; SetFill
            // later sets it directly.
            fill.size = new Vector2(fill.size.x - fillSizeChange, fill.size.y);
        }

        public void SetColor(Color color)
        {
            fill.color = color;
        }

        public void SetFill(float amount)
        {
            // E.g. a background width of 1 at half fill gives 0.32; at 0.1 the negative result is
            // floored to 0.
            fill.size = new Vector2(Mathf.Max(amount * background.size.x - fillSizeChange, 0), fill.size.y);
        }

    }
}
