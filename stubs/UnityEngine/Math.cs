// Stand-in for the Unity engine (not the engine's code): the vector and rotation math the scripts
// call, handed on to System.Numerics. Rotations follow the engine's conventions: Euler angles in
// degrees, applied z, then x, then y.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no ==, magnitude or Vector3.Distance, all of which Unity's Vector3 has, so
    /// TextScreen computes its own distances.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);

        internal N.Vector3 N => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Quaternion
    {
        internal readonly N.Quaternion q;

        internal Quaternion(N.Quaternion q) { this.q = q; }

        internal static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(Rad(y), Rad(x), Rad(z)));

        internal static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.N), Rad(angle)));

        /// <summary>Turns the forward axis (0, 0, 1) toward forward, keeping up above.</summary>
        internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var z = N.Vector3.Normalize(forward.N);
            var x = N.Vector3.Normalize(N.Vector3.Cross(up.N, z));
            var y = N.Vector3.Cross(z, x);
            var m = new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1);
            return new Quaternion(N.Quaternion.Normalize(N.Quaternion.CreateFromRotationMatrix(m)));
        }

        internal static Quaternion Inverse(Quaternion a) => new Quaternion(N.Quaternion.Inverse(a.q));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(N.Vector3.Transform(v.N, a.q));

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
            new Quaternion(N.Quaternion.Lerp(a.q, b.q, Math.Clamp(t, 0, 1)));

        public static float Angle(Quaternion a, Quaternion b) =>
            MathF.Acos(Math.Min(MathF.Abs(N.Quaternion.Dot(a.q, b.q)), 1)) * 2 * 180 / MathF.PI;

        /// <summary>Degrees from 0 to 360, in the order that Euler takes them.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float x = q.X, y = q.Y, z = q.Z, w = q.W;
                float pitch = MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1));
                float yaw = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                float roll = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                return new Vector3(Deg(pitch), Deg(yaw), Deg(roll));
            }
        }

        static float Rad(float degrees) => degrees * MathF.PI / 180;
        static float Deg(float radians) => ((radians * 180 / MathF.PI) % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public enum Space { World, Self }
}
