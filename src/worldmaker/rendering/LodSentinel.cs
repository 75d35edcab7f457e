/*
 * Shows or hides groups of object proxies according to their distance from the game camera.
 * BuildLodSystem sorts the proxies into a square grid of cell size step and creates one
 * LodSentinel per non-empty cell, at the cell centre under parent. Each sentinel listens to camera
 * position changes. Using a hysteresis band around Threshold, it runs a Show or Hide coroutine
 * over its proxies. Building and first-time showing both yield frames between steps, so the work
 * is spread over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using UnityEngine;
using Math = System.Math;

namespace com.drarezo.worldmaker.rendering
{
    public class LodSentinel : MonoBehaviour
    {
        /// <summary>
        /// Half-width of the band around Threshold: with Threshold 6 and 0.2, objects show below
        /// 5.8 units and hide beyond 6.2, so small camera moves near the edge do not flip them.
        /// </summary>
        public float Hysteresis = 0.2f;
        public IGameObjectProxy[] GameObjects;
        public float Threshold;
        /// <summary>
        /// Starts false, so the first camera update within range triggers Show, and no Hide can run
        /// before that.
        /// </summary>
        private bool activated;
        private bool spawned = false;
        private Coroutine lodChangeAnimation;

        // start is for lod system is activating
        private void Start()
        {
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnPositionChanged += OnZoomChanged;
        }

        private void OnDestroy()
        {
            if (MonoBehaviourSingleton<CameraManager>.instance != null && MonoBehaviourSingleton<CameraManager>.instance.GameCamera != null)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnPositionChanged -= OnZoomChanged;
            }
        }
        private void OnZoomChanged(Rect view, Vector3 position)
        {
            // Distance is measured in 3D from the sentinel's position, so camera height counts as
            // well as horizontal offset.
            var diff = this.gameObject.transform.position - position;
            if (diff.magnitude > this.Threshold + Hysteresis && this.activated)
            {
                // A running Show or Hide is stopped before the new one starts, so only the latest
                // decision completes.
                if (lodChangeAnimation != null)
                {
                    StopCoroutine(lodChangeAnimation);
                }
                lodChangeAnimation = StartCoroutine(Hide());
                this.activated = false;
            }
            if (diff.magnitude < this.Threshold - Hysteresis && !this.activated)
            {
                if (lodChangeAnimation != null)
                {
                    StopCoroutine(lodChangeAnimation);
                }
                lodChangeAnimation = StartCoroutine(Show());
                this.activated = true;
            }
        }

        private IEnumerator Show()
        {
            foreach (var g in this.GameObjects)
            {
                if (g == null)
                {
                    continue;
                }
                g.Activate();
                // Only a proxy's first activation waits a frame, which spreads out work such as
                // BuildingGameObjectProxy's one-time builder call; later Shows go through all
                // proxies in one frame.
                if (!g.IsSpawned)
                {
                    yield return null;
                    g.IsSpawned = true;
                }
            }

            yield return null;
        }

        private IEnumerator Hide()
        {
            foreach (var g in this.GameObjects)
            {
                if (g == null)
                {
                    continue;
                }
                g.Deactivate();
            }
            yield return null;
        }

        /// <summary>
        /// Three passes, skipping null entries. The first finds the bucket range of all positions
        /// on x and z, the second fills a 2D array of lists, and the third creates a sentinel with
        /// Threshold 6 per filled cell. It yields a frame whenever more than the configured
        /// generationFrameTime has passed since the last yield.
        /// </summary>
        public static IEnumerator BuildLodSystem(List<IGameObjectProxy> objects, float step, Transform parent)
        {
            float timeLastFrame = Time.realtimeSinceStartup;
            float timeCheck = 1.0f / 15; //15 fps theshold
            long minXBucket = long.MaxValue;
            long minYBucket = long.MaxValue;
            long maxXBucket = long.MinValue;
            long maxYBucket = long.MinValue;

            var timer = Time.realtimeSinceStartup;
            float frameTime = Singleton<Config>.instance.devConfig.cityGeometry.generationFrameTime;
            for (int i = 0; i < objects.Count; i++)
            {
                var obj = objects[i];
                if (obj != null)
                {
                    if (Time.realtimeSinceStartup - timer > frameTime)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }

                    var pos = obj.GetPosition();

                    // The minimum uses Floor and the maximum Ceiling, and one more cell is added
                    // later, so every floored index fits. With step 10, x at -3 and 25 give
                    // buckets -1 to 3 and a span of 5, and x = 25 lands at index 3.
                    minXBucket = Math.Min(minXBucket, (long)Math.Floor(pos.x / step));
                    minYBucket = Math.Min(minYBucket, (long)Math.Floor(pos.z / step));
                    maxXBucket = Math.Max(maxXBucket, (long)Math.Ceiling(pos.x / step));
                    maxYBucket = Math.Max(maxYBucket, (long)Math.Ceiling(pos.z / step));
                }
                
            }

            var spanX = maxXBucket - minXBucket + 1;
            var spanY = maxYBucket - minYBucket + 1;

            // Indexed by offset from the minimum bucket, so negative world coordinates map to
            // non-negative indices.
            var lodBuckets = new List<IGameObjectProxy>[spanX, spanY];

            for (int i = 0; i < objects.Count; i++)
            {

                var obj = objects[i];

                if (obj != null)
                {
                    if (Time.realtimeSinceStartup - timer > frameTime)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }

                    var pos = obj.GetPosition();

                    var xBucket = (long)Math.Floor(pos.x / step) - minXBucket;
                    var yBucket = (long)Math.Floor(pos.z / step) - minYBucket;


                    if (lodBuckets[xBucket, yBucket] == null)
                    {
                        lodBuckets[xBucket, yBucket] = new List<IGameObjectProxy>();
                    }
                    lodBuckets[xBucket, yBucket].Add(obj);
                }
                
            }

            for (int ix = 0; ix < lodBuckets.GetLength(0); ix++)
            {
                for (int iy = 0; iy < lodBuckets.GetLength(1); iy++)
                {
                    if (Time.realtimeSinceStartup - timer > frameTime)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }
                    if (lodBuckets[ix, iy] == null)
                    {
                        continue;
                    }
                    GameObject sentinelGo = null;
                    if(Singleton<Config>.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity)
                    {
                        // Descriptive names are given only when the optimization config asks for
                        // them; otherwise the name is left empty.
                        sentinelGo = new GameObject(string.Format("lod-sentinel-{0}-{1}", ix, iy));
                    }
                    else
                    {
                        sentinelGo = new GameObject(string.Empty);
                    }
                    
                    var sentinel = sentinelGo.AddComponent<LodSentinel>();
                    sentinel.GameObjects = lodBuckets[ix, iy].ToArray();
                    sentinel.Threshold = 6;

                    sentinelGo.transform.SetParent(parent);
                    // Puts the sentinel at the centre of its cell in the parent's space: in the
                    // example above, index 3 gives -10 + 3.5 × 10 = 25, the middle of 20 to 30.
                    sentinelGo.transform.localPosition = new Vector3(minXBucket * step + (0.5f + ix) * step, 0, minYBucket * step + (0.5f + iy) * step);
                }
            }
        }
    }
}
