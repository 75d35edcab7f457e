/*
 * Holds a serializable snapshot of a dot's position, radius, shape and two interior values, and
 * overwrites them in place by setting, copying or blending.
 */
namespace com.drarezo.operator112.tutorials {
    using System;
    using UnityEngine;
    
    [Serializable]
    public struct DotState
    {
        public Vector2 Position;
        public float Radius;
        public float Shape;
        public float InteriorX;
        public float InteriorY;
        
        public void SetValues(Vector2 Position, float Radius, float Shape, float InteriorX, float InteriorY)
        {
            this.Position = Position;
            this.Radius = Radius;
            this.Shape = Shape;
            this.InteriorX = InteriorX;
            this.InteriorY = InteriorY;
        }

        /// <summary>
        /// Only Position and Radius change here; Shape, InteriorX and InteriorY keep whatever they
        /// held before.
        /// </summary>
        public void SetValues(Vector2 Position, float Radius)
        {
            this.Position = Position;
            this.Radius = Radius;
        }

        public void SetValuesFrom(DotState other)
        {
            Position = other.Position;
            Radius = other.Radius;
            Shape = other.Shape;
            InteriorX = other.InteriorX;
            InteriorY = other.InteriorY;
        }

        /// <summary>
        /// Each field is blended on its own, and Unity clamps v to 0..1, so a Radius blend from 2
        /// to 6 gives 3 at v = 0.25.
        /// </summary>
        public void LerpValues(DotState s1, DotState s2, float v)
        {
            Position = Vector2.Lerp(s1.Position, s2.Position, v);
            Radius = Mathf.Lerp(s1.Radius, s2.Radius, v);
            Shape = Mathf.Lerp(s1.Shape, s2.Shape, v);
            InteriorX = Mathf.Lerp(s1.InteriorX, s2.InteriorX, v);
            InteriorY = Mathf.Lerp(s1.InteriorY, s2.InteriorY, v);
        }
    }
}
