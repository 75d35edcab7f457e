/*
 * Marks the assigned Graphic's vertices dirty every frame so mesh effects on it rebuild each
 * frame; Reset fills m_graphic from the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.visual.texteffects
{
    public class SetDirty:MonoBehaviour
    {
        public Graphic m_graphic;

        

        private void Reset()
        {
            this.m_graphic = GetComponent<Graphic>();

        }

        private void Update()
        {
            this.m_graphic.SetVerticesDirty();
        }
    }
}
