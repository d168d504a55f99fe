/*
 * Stand-in for the Unity engine's Vector3 and Quaternion, with Unity's conventions: forward is
 * rotation*(0,0,1), up rotation*(0,1,0), right rotation*(1,0,0). System.Numerics does the maths.
 */
using Num = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Vector3 also has magnitude, normalized, Cross and other members that this stub
    /// lacks.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

        internal Num.Vector3 N => new(x, y, z);
        internal static Vector3 From(Num.Vector3 v) => new(v.X, v.Y, v.Z);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        Quaternion(Num.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }

        Num.Quaternion N => new(x, y, z, w);

        public static Quaternion identity => new(Num.Quaternion.Identity);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(Num.Vector3.Transform(v.N, q.N));

        /// <summary>
        /// This is internal here, whereas Unity's Quaternion.Inverse is public.
        /// </summary>
        internal static Quaternion Inverse(Quaternion q) => new(Num.Quaternion.Inverse(q.N));

        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new(Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.N), angle * System.MathF.PI / 180));

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // The rows are the rotated right, up and forward axes; right = Cross(up, forward).
            var f = Num.Vector3.Normalize(forward.N);
            var r = Num.Vector3.Normalize(Num.Vector3.Cross(upwards.N, f));
            var u = Num.Vector3.Cross(f, r);
            return new(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(
                r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
        }
    }
}
