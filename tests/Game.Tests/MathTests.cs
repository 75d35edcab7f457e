using System;
using com.drarezo.utilities.geo;
using com.drarezo.worldmaker.data.weather;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MathTests
    {
        // The map places lat/lon on Web Mercator tiles (zoom 14 = 2445.98 m per tile): longitude
        // goes to x, latitude to z; the tile mapper inverts exactly, and lat survives a round trip.
        [Fact]
        public void GeoMappersPlaceKnownPointsOnMercatorTiles()
        {
            var wgs = new Wgs84CoordinateMapper(0f, 0f, 14);
            Vector3 p = wgs.toUnitySpace(45f, 1f, 0f);
            Assert.Equal(45.5111f, p.x, 3);
            Assert.Equal(2298.265f, p.z, 1);

            var projection = new MercatorProjection();
            Assert.Equal(52.2297f, MercatorProjection.metersToLat(projection.projLatToMeters(52.2297f)), 3);
            Assert.Equal(6841765.2, projection.projLatToMeters(52.2297f), 2.0);
            Assert.Equal("33°30'S 18°15'E", MercatorProjection.LatLonToString(-33.5f, 18.25f));

            float res = MercatorProjection.resolution(14);
            var tiles = new WebMercatorMapper(4096f, 2048f, 14, 10f);
            Vector3 u = tiles.toUnitySpace(4096f + res, 2048f + 2f * res, 0f);
            Assert.True(u == new Vector3(20f, 0f, 10f), u.ToString("F4"));
            Vector2 back = tiles.ToWorldSpace(new Vector3(12.5f, 3f, -7.25f));
            Assert.True(tiles.toUnitySpace(back.y, back.x, 0f) == new Vector3(12.5f, 0f, -7.25f));
        }

        // Weather noise: the same seed gives the same smooth series of Perlin values in 0..1.
        [Fact]
        public void PerlinWeatherNoiseIsSeededSmoothAndInRange()
        {
            UnityEngine.Random.InitState(1234);
            float[] a = WeatherForecastGenerator.GetPerlinNoiseArray(100, 0.05f);
            UnityEngine.Random.InitState(1234);
            float[] b = WeatherForecastGenerator.GetPerlinNoiseArray(100, 0.05f);
            Assert.Equal(a, b);
            float min = 1f, max = 0f;
            for (int i = 0; i < a.Length; i++)
            {
                Assert.InRange(a[i], 0f, 1f);
                if (i > 0) Assert.True(Math.Abs(a[i] - a[i - 1]) < 0.1f);
                min = Math.Min(min, a[i]);
                max = Math.Max(max, a[i]);
            }
            Assert.True(max - min > 0.1f);
        }
    }
}
