/*
 * Wraps another position mapper and raises points onto a straight bridge deck. The deck runs
 * between the line's first and last points at the given start and end altitudes. The constructor
 * maps both endpoints once; each later query blends their heights by horizontal distance, bounded
 * below by the ground. Reverse mapping is unsupported.
 */
using com.drarezo.utilities.geo;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker.builder
{
    public class BridgePosMapper : IPosMapper
    {
        private com.drarezo.worldmaker.data.OsmLine bridgeLine;
        private com.drarezo.utilities.geo.IPosMapper baseMapper;
        private float altStart;
        private float altEnd;
        private float maxDelta;

        private Vector3 v0;
        private Vector3 v1;

        public BridgePosMapper( com.drarezo.worldmaker.data.OsmLine bridgeLine,
                                com.drarezo.utilities.geo.IPosMapper baseMapper,
                                float altStart,
                                float altEnd,
                                float maxDelta = float.PositiveInfinity )
        {
            this.bridgeLine = bridgeLine;
            this.baseMapper = baseMapper;
            this.altStart = altStart;
            this.altEnd = altEnd;
            this.maxDelta = maxDelta;

            // The line's y values are passed as latitude and its x values as longitude.
            v0 = baseMapper.toUnitySpace( bridgeLine.y.First(), bridgeLine.x.First(), altStart );
            v1 = baseMapper.toUnitySpace( bridgeLine.y.Last(), bridgeLine.x.Last(), altEnd );
        }

        public Vector3 toUnitySpace( float lat, float lon, float altMeters )
        {
            Vector3 v = baseMapper.toUnitySpace( lat, lon, altMeters );
            Vector3 vGround = baseMapper.toUnitySpace( lat, lon, 0 );

            // distance to start/end
            float d1 = Mathf.Abs( v.x - v0.x ) + Mathf.Abs( v.z - v0.z );
            float d2 = Mathf.Abs( v.x - v1.x ) + Mathf.Abs( v.z - v1.z );

            if( d1 + d2 != 0 )
            {

                // Each endpoint is weighted by the distance to the other one. For example, d1=1
                // and d2=3 give 0.75·v0.y + 0.25·v1.y.
                float height = ( d2 / ( d1 + d2 ) ) * v0.y + ( d1 / ( d1 + d2 ) ) * v1.y;

                // Wherever the ground rises above the deck, the ground is used instead.
                if( vGround.y > height )
                    return vGround;
                // With the default infinite maxDelta this branch never fires.
                if( height - v.y > maxDelta )
                    return v;

                return new Vector3( v.x, height, v.z ); // linear interpolation at 2D
            }
            // This is reached only when v matches both endpoints in x and z.
            return new Vector3( v.x, 0, v.z );
        }

        public Vector2 ToWorldSpace( Vector3 position )
        {
            throw new System.NotSupportedException();
        }
    }
}
