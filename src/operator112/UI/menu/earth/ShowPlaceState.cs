/*
 * Globe state that turns the earth to a given latitude and longitude and marks the spot with a
 * growing city light. On entry it resets the zoom and starts a light coroutine on the earth
 * object. For the first 0.25 s Tick keeps spinning the globe; after that the coroutine sets show
 * and Tick lerps toward rotations built from lat and lon. Zooming begins after a one-second delay,
 * and exit stops the coroutines, hides the light and zooms out.
 */
using UnityEngine;
using System.Collections;

namespace com.drarezo.operator112.UI.menu.earth
{
    public class ShowPlaceState : EarthState
    {
        private readonly float lat;
        private readonly float lon;

        
        private Quaternion latTarget;
        private Quaternion lonTarget;
        private bool show;

        const float DelayBeforeZoomStart = 1f;
        float _currentDelayBeforeZoomStart;
        readonly GlobeClicker globeClicker;
        

        private static WaitForSeconds showLightWait = new WaitForSeconds(.25f);

        public ShowPlaceState(MenuEarth earth, float lat, float lon, GlobeClicker globeClicker)
            : base(earth)
        {
            this.lat = lat;
            this.lon = lon;
            this.globeClicker = globeClicker;
            
        }


        public override void Tick()
        {
            if( show)
            {
                this.earth.LerpLat(latTarget, 1);
                this.earth.LerpLon(lonTarget, 1);
            }
            else
            {
                this.earth.Rotate(Time.deltaTime);

            }

            // The countdown keeps falling on every tick, and once it is below zero the zoom
            // advances by three times the frame time. At 60 fps zooming begins around the 61st
            // tick.
            if ( (_currentDelayBeforeZoomStart -= Time.deltaTime) < 0)
                globeClicker.UpdateZoom(Time.deltaTime * 3);
            
        }

        public override void OnStateEnter()
        { 

            _currentDelayBeforeZoomStart = DelayBeforeZoomStart;
            // Latitude becomes a negated tilt about X and longitude a turn about Y. For example,
            // lat 50 and lon 20 give Euler(-50, 0, 0) and Euler(0, 20, 0).
            this.latTarget = Quaternion.Euler(-lat, 0, 0);
            this.lonTarget = Quaternion.Euler(0, lon, 0);
            
            show = false;
            globeClicker.RestartCustomZoom();

            this.earth.StartCoroutine(ShowCityLight());
        }

        public IEnumerator Delay()
        {
            yield return showLightWait;
            show = true;
        }

        public IEnumerator ShowCityLight()
        {
            this.earth.CityLight.SetActive(false);
            this.earth.CityLight.transform.localRotation = Quaternion.Euler(new Vector3(lat, -lon, 0));
            this.earth.CityLightScaler.localScale = Vector3.zero;
            // Runs Delay as a nested coroutine, so show turns true after 0.25 s, at the same
            // moment the light starts to appear.
            yield return Delay();
            float scale = 0;

            this.earth.CityLight.SetActive(true);
            // The scale grows by the frame time and takes about a second to reach 1. The last step
            // overshoots, so the scale is then set to exactly one.
            while (this.earth.CityLightScaler.localScale.x < 1)
            {
                scale += Time.deltaTime;
                this.earth.CityLightScaler.localScale = new Vector3(scale, scale, scale);
                yield return null;
            }        

            this.earth.CityLightScaler.localScale = Vector3.one;
        }

        public override void OnStateExit()
        {
            // Stops every coroutine on the earth object, which includes a light growth that has
            // not finished.
            this.earth.StopAllCoroutines();
            this.earth.CityLight.SetActive(false);
            globeClicker.ZoomOut();

        }
    }
}
