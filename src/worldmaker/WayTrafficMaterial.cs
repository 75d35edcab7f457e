/*
 * Controls how one way segment's renderer shows traffic, using a display mode shared by all
 * instances. Awake caches the renderer and a property block and assigns a shared jam material.
 * Depending on mode, Start then swaps the material, hides the renderer and may add a looping
 * animation, or colors the way from NavConnection data. In LIT_JAMS mode, UpdateDisplayFast shows
 * or hides the object from the congestion set by SetCongestion and switches between normal and
 * flood jam materials. SetSegment marks which slice of the way's UV length this object covers, and
 * that slice reaches the shader on the next display update.
 */
using com.drarezo.worldmaker.data;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    public class WayTrafficMaterial : MonoBehaviour
    {

        /// <summary>
        /// Loaded on first use and then shared by every instance.
        /// </summary>
        private static AnimationClip animationTrafficClip = null;



        /// <summary>
        /// Shader property IDs are looked up once, so later writes avoid string lookups.
        /// </summary>
        private static int _ColorAInt = Shader.PropertyToID("_ColorA");
        private static int _ColorBInt = Shader.PropertyToID("_ColorB");


        private static int propBlock_MinV = Shader.PropertyToID("_MinV");
        private static int propBlock_MaxV = Shader.PropertyToID("_MaxV");

        private static Material[] trafficMaterials_lights;
        private static Material[] trafficMaterials_waves;
        private static Material[] trafficMaterials_waves_lit;


        /// <summary>
        /// Position of this piece among totalSegments pieces of the way; SetSegment sets both
        /// values.
        /// </summary>
        private int segmentIndex = 1;

        private int totalSegments = 1;


        private int trafficIndex = -1;


        private Renderer _renderer;

        private MaterialPropertyBlock _propBlock;

        private float CongestionForward;

        /// <summary>
        /// Static, so every instance shares one mode. Start reads it only once, so changing it
        /// later doesn't redo setup on existing instances.
        /// </summary>
        public static WayCongestionDisplayMode mode;


        public data.NavConnection highway;


        public float roadCapacityLimit;


        public WayTrafficDebug wayTrafficDebug;


        public float uvFilp;
        public float uvLength;

        public void SetCongestion(float value)
        {
            CongestionForward = value;

        }


        public void ShowTrafficTexture(bool isActive)
        {
            Material material = null;
            if (mode == WayCongestionDisplayMode.LIGHTS)
            {
                // Only LIGHTS and WAVES pick a material, the last of that mode's array; in other
                // modes the method returns with nothing changed.
                material = trafficMaterials_lights.Last<Material>();
            }
            else if (mode == WayCongestionDisplayMode.WAVES)
            {
                material = trafficMaterials_waves.Last<Material>();
            }


            if (material == null) { return; }



            _renderer = GetComponent<Renderer>();

            // A false value makes UpdateDisplayFast skip all work, and turning it back on leaves
            // the current material as it is.
            this.isActive = isActive;
            if (!isActive)
            {
                trafficIndex = -1;
                _renderer.material = material;
            }
        }




        private void Awake()
        {
            _renderer = GetComponent<Renderer>();
            _propBlock = new MaterialPropertyBlock();

            // Every instance starts on the shared jam material, which Start may replace according
            // to mode.
            SetMaterial();
        }


        private static AnimationClip GetAnimation()
        {
            if (animationTrafficClip == null)
            {
                animationTrafficClip = Resources.Load<AnimationClip>("Materials/Traffic/TrafficAnimation");
            }
            return animationTrafficClip;
        }



        bool isFlood;
        bool isDirty;


        bool isActive = true;

        public bool @set;



        private static Material traffic_Jam_2;
        /// <summary>
        /// Static, so the instantiated jam materials are created once, by the first Awake, and
        /// shared by all instances.
        /// </summary>
        private static Material Traffic_Jam_2;
        private static Material Traffic_Jam_Flood;


        public void UpdateDisplayFast(bool isFlood)
        {
            if (!isActive)
            {
                return;
            }

            if (mode == WayCongestionDisplayMode.LIT_JAMS)
            {
                // Congestion is compared with half the capacity. For example, 30 against a limit
                // of 80 gives 0.75, just enough to show. A zero limit makes val infinite or NaN,
                // and either way the object is shown.
                float val = CongestionForward / roadCapacityLimit * 2;
                if (val < 0.75f)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    // The material is swapped only when the flood flag changes, so it isn't
                    // reassigned every frame.
                    if (!@set || !gameObject.activeSelf || this.isFlood != isFlood)
                    {
                        @set = true;
                        if (this.isFlood != isFlood)
                        {
                            this.isFlood = isFlood;
                            _renderer.material = isFlood == false ? Traffic_Jam_2 : Traffic_Jam_Flood;
                        }
                    }
                    gameObject.SetActive(true);
                }

                // Runs whether the object was shown or hidden, applying any pending SetSegment
                // change.
                UpdateSegmentDisplay();
            }
        }



        void Start()
        {
            // Start runs after Awake, so _renderer is already set here.
            switch (mode)
            {
                case WayCongestionDisplayMode.REVEAL:
                    _renderer.material = Resources.Load<Material>("Materials/Traffic/RoadsReveal");
                    break;
                case WayCongestionDisplayMode.TEXTURE:
                    _renderer.material = Resources.Load<Material>("Materials/Traffic/TrafficMaterial");
                    break;
                case WayCongestionDisplayMode.DEBUG:
                    _renderer.material = Resources.Load<Material>("Materials/Traffic/TrafficDebugMaterial");
                    break;
                case WayCongestionDisplayMode.WAVES:
                    _renderer.enabled = false;
                    break;
                case WayCongestionDisplayMode.WAVES_LIT:
                    _renderer.enabled = false;
                    gameObject.layer = LayerMask.NameToLayer("Bloomable");
                    break;
                case WayCongestionDisplayMode.LIGHTS:
                case WayCongestionDisplayMode.LIGHTS_MAX:
                    _renderer.enabled = false;
                    gameObject.layer = LayerMask.NameToLayer("Bloomable");
                    Animation anim = gameObject.AddComponent<Animation>();
                    anim.AddClip(GetAnimation(), "loop");
                    anim.Play("loop");
                    break;
                case WayCongestionDisplayMode.ROAD_CLASS:
                    // roadClass is divided by 50 to get a 0..1 color scale. For example, class 25
                    // gives 0.5, which is pure yellow.
                    UpdateDebugColor(colorForCongestion(highway.roadClass * 1f / 50.0f));
                    break;
                case WayCongestionDisplayMode.WORLD_BOUNDARY:
                    UpdateDebugColor(highway.boundary ? Color.yellow : Color.green);
                    break;
                case WayCongestionDisplayMode.CELL_BOUNDARY:
                    UpdateDebugColor(highway.cellBoundary ? Color.yellow : Color.green);
                    break;
                case WayCongestionDisplayMode.BACKBONE_ADJACENT:
                    UpdateDebugColor(highway.backboneAdjacent ? Color.yellow : Color.green);
                    break;
                // LIT_JAMS keeps the jam material from Awake and leaves visibility to
                // UpdateDisplayFast.
                case WayCongestionDisplayMode.LIT_JAMS:
                    break;
            }
        }

        public void UpdateDebugColor(Color c)
        {
            // The debug material is loaded on each call, and both directions then get the same
            // color.
            _renderer.material = Resources.Load<Material>("Materials/Traffic/TrafficDebugMaterial");
            SetColors(c, c);
            UpdateSegmentDisplay();
        }

        public void SetColors(Color forward, Color reverse)
        {
            // Reads the current block first, so properties already on it, such as the segment
            // range, are kept.
            _renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetColor(_ColorAInt, forward);
            _propBlock.SetColor(_ColorBInt, reverse);
            _renderer.SetPropertyBlock(_propBlock);
        }

        public void SetSegment(int i, int c)
        {
            segmentIndex = i;
            totalSegments = c;
            // Only marks the change; the shader range is written on the next UpdateSegmentDisplay.
            isDirty = true;
        }

        public void SetMaterial()
        {
            // Both checks test the shared statics, so loading and instantiation happen once for
            // all instances.
            if (Traffic_Jam_2 == null)
            {
                traffic_Jam_2 = Resources.Load<Material>("Materials/Traffic/Traffic_Jam_2");
                Traffic_Jam_2 = GameObject.Instantiate(traffic_Jam_2);
            }
            if (Traffic_Jam_Flood == null)
            {
                Traffic_Jam_Flood = GameObject.Instantiate(Resources.Load<Material>("Materials/Traffic/Traffic_Jam_Flood"));
            }

            _renderer.material = Traffic_Jam_2;
        }

        private void UpdateSegmentDisplay()
        {

            if (isDirty)
            {
                if (_renderer != null)
                {
                    // With this config flag off, nothing is written, but isDirty is still cleared
                    // below.
                    if (operator112.util.Config.instance.devConfig.trafficConfig.changePropertyBlock)
                    {
                        float lineSize = this.uvLength / totalSegments;
                        float min, max;
                        int index = 0;

                        _renderer.GetPropertyBlock(_propBlock);

                        if (lineSize > 0)
                        {
                            // With a positive size, pieces are counted from the far end. For
                            // example, uvLength 10 with 4 pieces and segmentIndex 0 gives index 3
                            // and range 7.5..10.
                            index = (totalSegments - segmentIndex - 1);
                            min = index * lineSize;
                            max = (index + 1) * lineSize;
                        }
                        else
                        {
                            // With a zero or negative size, the index is used as is and min and
                            // max swap roles. For example, uvLength -8 with 4 pieces and
                            // segmentIndex 1 gives min -4 and max -2.
                            index = segmentIndex;
                            min = (index + 1) * lineSize;
                            max = index * lineSize;
                        }




                        _propBlock.SetFloat(propBlock_MinV, min);
                        _propBlock.SetFloat(propBlock_MaxV, max);


                        _renderer.SetPropertyBlock(_propBlock);
                    }
                }
                isDirty = false;
            }
        }

        /// <summary>
        /// Returns a color for national congestion index.
        /// </summary>
        /// <param name="c">[0, 1]</param>
        public static Color colorForCongestion(float c)
        {
            // Maps 0..1 in four equal bands: dark green to green, green to yellow, yellow to red,
            // then red to white. For example, 0.6 lies 40% of the way from yellow to red. Values
            // below 0 give dark green, and 1 or more give white.
            if (c < 0) { return new Color(0, 0.5f, 0); }
            else if (c < 0.25) { return Color.Lerp(new Color(0, 0.5f, 0), Color.green, c * 4); }
            else if (c < 0.5) { return Color.Lerp(Color.green, Color.yellow, (c - 0.25f) * 4); }
            else if (c < 0.75) { return Color.Lerp(Color.yellow, Color.red, (c - 0.5f) * 4); }
            else if (c < 1) { return Color.Lerp(Color.red, Color.white, (c - 0.75f) * 4); }
            else { return Color.white; }
        }
    }
}
