// A stand-in for the Unity engine: the maths that the boids scripts call.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z){ this.x=x; this.y=y; this.z=z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x+b.x, a.y+b.y, a.z+b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x-b.x, a.y-b.y, a.z-b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x*d, a.y*d, a.z*d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x/d, a.y/d, a.z/d);

        public static float Magnitude(Vector3 v) => MathF.Sqrt(v.x*v.x+v.y*v.y+v.z*v.z);
        public static float Distance(Vector3 a, Vector3 b) => Magnitude(a-b);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w){ this.x=x; this.y=y; this.z=z; this.w=w; }

        // The rotation that turns the z axis to forward, keeping the y axis up as far as it can.
        public static Quaternion LookRotation(Vector3 forward)
        {
            float len = Vector3.Magnitude(forward);
            // A zero forward gives the identity here with no message, whereas Unity also logs that
            // the look rotation vector is zero.
            if(len == 0) return new Quaternion(0, 0, 0, 1);
            Vector3 f = forward/len;
            Vector3 r = Cross(new Vector3(0, 1, 0), f);
            r = Vector3.Magnitude(r) == 0 ? new Vector3(1, 0, 0) : r/Vector3.Magnitude(r);
            Vector3 u = Cross(f, r);
            // The rotation matrix has the columns r, u and f.
            float t = r.x+u.y+f.z;
            if(t > 0){
                float s = MathF.Sqrt(t+1)*2;
                return new Quaternion((u.z-f.y)/s, (f.x-r.z)/s, (r.y-u.x)/s, s/4);
            }
            if(r.x > u.y && r.x > f.z){
                float s = MathF.Sqrt(1+r.x-u.y-f.z)*2;
                return new Quaternion(s/4, (u.x+r.y)/s, (f.x+r.z)/s, (u.z-f.y)/s);
            }
            if(u.y > f.z){
                float s = MathF.Sqrt(1+u.y-r.x-f.z)*2;
                return new Quaternion((u.x+r.y)/s, s/4, (f.y+u.z)/s, (f.x-r.z)/s);
            }
            float q = MathF.Sqrt(1+f.z-r.x-u.y)*2;
            return new Quaternion((f.x+r.z)/q, (f.y+u.z)/q, q/4, (r.y-u.x)/q);
        }

        static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y*b.z-a.z*b.y, a.z*b.x-a.x*b.z, a.x*b.y-a.y*b.x);
    }

    public static class Mathf
    {
        public static float Floor(float f) => MathF.Floor(f);
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble never reaches 1, so value stays below 1 in this stub, whereas Unity's
        /// Random.value can return 1.
        /// </summary>
        static readonly System.Random generator = new System.Random();

        // A number from 0 to 1.
        public static float value => (float)generator.NextDouble();
    }
}
