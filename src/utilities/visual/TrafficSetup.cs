/*
 * Writes the four inspector values into the renderer's material property block at Start, giving
 * each renderer its own values without editing the shared material.
 */
using UnityEngine;

namespace com.drarezo.utilities.visual
{
    public class TrafficSetup:MonoBehaviour
    {
        public float V_MIN;
        public float V_MAX;

        public float _RampUp;
        public float _RampDown;

        void Start()
        {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            Renderer rend = this.GetComponent<Renderer>();
            // The block is read first so properties already set on the renderer are kept.
            rend.GetPropertyBlock(mpb);
            rend.GetPropertyBlock(mpb);
            mpb.SetFloat("_MinV", V_MIN);
            mpb.SetFloat("_MaxV", V_MAX);
            mpb.SetFloat("_RampUp", _RampUp);
            mpb.SetFloat("_RampDown", _RampDown);
            rend.SetPropertyBlock(mpb);
        }
    }
}
