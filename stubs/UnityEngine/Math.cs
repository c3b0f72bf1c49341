// Stand-in for the Unity engine, not the engine itself: the vector and rotation maths that the
// scripts compute with, done by System.Numerics.
using System;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(Numerics.Vector3 v) : this(v.X, v.Y, v.Z) { }

        internal Numerics.Vector3 numerics { get { return new Numerics.Vector3(x, y, z); } }

        /// <summary>
        /// Any index other than 0 or 1 gives z in this stub, unlike Unity, which throws for an
        /// index outside 0 to 2.
        /// </summary>
        public float this[int index] { get { return index == 0 ? x : index == 1 ? y : z; } }

        public float magnitude { get { return numerics.Length(); } }

        /// <summary>The unit vector, or zero when the vector is too short to turn into one.</summary>
        public Vector3 normalized { get { return magnitude > 1e-5f ? this / magnitude : new Vector3(); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.numerics + b.numerics); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.numerics - b.numerics); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.numerics * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.numerics / d); }

        public override string ToString()
        {
            return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        internal Quaternion(Numerics.Quaternion q)
        {
            x = q.X;
            y = q.Y;
            z = q.Z;
            w = q.W;
        }

        internal Numerics.Quaternion numerics { get { return new Numerics.Quaternion(x, y, z, w); } }

        public static Quaternion identity { get { return new Quaternion(Numerics.Quaternion.Identity); } }

        /// <summary>Degrees about z, then x, then y, as the engine applies them.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        /// <summary>Looks along forward with the world's up kept up; identity for a zero vector.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler(-MathF.Asin(f.y) / Mathf.Deg2Rad, MathF.Atan2(f.x, f.z) / Mathf.Deg2Rad, 0.0f);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return new Quaternion(Numerics.Quaternion.Slerp(a.numerics, b.numerics, Mathf.Clamp(t, 0.0f, 1.0f)));
        }

        /// <summary>The Euler angles in degrees, each from 0 up to 360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 forward = this * new Vector3(0.0f, 0.0f, 1.0f);
                Vector3 right = this * new Vector3(1.0f, 0.0f, 0.0f);
                Vector3 up = this * new Vector3(0.0f, 1.0f, 0.0f);
                Vector3 radians = new Vector3(MathF.Asin(Mathf.Clamp(-forward.y, -1.0f, 1.0f)), MathF.Atan2(forward.x, forward.z), MathF.Atan2(right.y, up.y));
                return new Vector3(Degrees(radians.x), Degrees(radians.y), Degrees(radians.z));
            }
        }

        static float Degrees(float radians)
        {
            return (radians / Mathf.Deg2Rad + 360.0f) % 360.0f;
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return new Vector3(Numerics.Vector3.Transform(point.numerics, rotation.numerics));
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180.0f;

        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Abs(float f) { return MathF.Abs(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }
}
