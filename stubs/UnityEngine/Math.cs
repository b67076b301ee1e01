// Stand-in for the Unity engine (not the engine itself): the vector, rotation and matrix maths that
// src/ calls, handed on to System.Numerics where that does the work.
using System;
using Num = System.Numerics;

namespace UnityEngine
{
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

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
        public float sqrMagnitude { get { return Dot(this, this); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 Normalize(Vector3 v)
        {
            float length = v.magnitude;
            return length < 1e-5f ? zero : v / length;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }

        /// <summary>Unsigned angle in degrees, times the sign of axis · (from × to), a sign of 0 counting as +1.</summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float denominator = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            float angle = denominator < 1e-15f ? 0 : Mathf.Acos(Math.Clamp(Dot(from, to) / denominator, -1f, 1f)) * Mathf.Rad2Deg;
            return Dot(axis, Cross(from, to)) < 0 ? -angle : angle;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }

        internal Num.Vector3 ToNumerics() { return new Num.Vector3(x, y, z); }
        internal static Vector3 From(Num.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    /// <summary>Only the conversions to and from Vector3 (w = 0 one way, dropped the other).</summary>
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static implicit operator Vector4(Vector3 v) { return new Vector4 { x = v.x, y = v.y, z = v.z }; }
        public static implicit operator Vector3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }
    }

    /// <summary>
    /// Identity, composition, inverse and LookRotation are internal here, so code outside this
    /// assembly can only build rotations with Euler and read eulerAngles. Unity offers
    /// Quaternion.identity, Quaternion.Inverse, LookRotation and the * operators publicly.
    /// </summary>
    public struct Quaternion
    {
        internal Num.Quaternion value;

        internal Quaternion(Num.Quaternion value) { this.value = value; }

        internal static Quaternion identity { get { return new Quaternion(Num.Quaternion.Identity); } }

        /// <summary>z degrees about z, then x about x, then y about y.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad));
        }

        /// <summary>The Euler decomposition back, each angle in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 right = Rotate(new Vector3(1, 0, 0));
                Vector3 up = Rotate(new Vector3(0, 1, 0));
                Vector3 forward = Rotate(new Vector3(0, 0, 1));
                float x = (float)Math.Asin(Math.Clamp(-forward.y, -1f, 1f));
                float y, z;
                if (Math.Abs(forward.y) < 0.999999f)
                {
                    y = (float)Math.Atan2(forward.x, forward.z);
                    z = (float)Math.Atan2(right.y, up.y);
                }
                else
                {
                    y = (float)Math.Atan2(-right.z, right.x);
                    z = 0;
                }
                return new Vector3(Wrap(x * Mathf.Rad2Deg), Wrap(y * Mathf.Rad2Deg), Wrap(z * Mathf.Rad2Deg));
            }
        }

        static float Wrap(float degrees)
        {
            degrees %= 360f;
            degrees = degrees < 0 ? degrees + 360f : degrees;
            // Rounding can land on 360, and -0 + 0 is 0.
            return degrees >= 360f ? 0f : degrees + 0f;
        }

        internal Vector3 Rotate(Vector3 v) { return Vector3.From(Num.Vector3.Transform(v.ToNumerics(), value)); }
        internal static Quaternion Multiply(Quaternion a, Quaternion b) { return new Quaternion(a.value * b.value); }
        internal Quaternion inverse { get { return new Quaternion(Num.Quaternion.Inverse(value)); } }

        /// <summary>The rotation whose local +z is forward and whose local +y is as near up as it can be.</summary>
        internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = Vector3.Normalize(forward);
            Vector3 r = Vector3.Normalize(Vector3.Cross(up, f));
            if (r.sqrMagnitude == 0)
            {
                r = new Vector3(1, 0, 0);
            }
            Vector3 u = Vector3.Cross(f, r);
            Num.Matrix4x4 basis = new Num.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
            return new Quaternion(Num.Quaternion.CreateFromRotationMatrix(basis));
        }
    }

    /// <summary>
    /// A matrix that multiplies column vectors. It keeps its transpose as a System.Numerics matrix,
    /// which multiplies row vectors.
    /// </summary>
    public struct Matrix4x4
    {
        internal Num.Matrix4x4 rows;

        internal Matrix4x4(Num.Matrix4x4 rows) { this.rows = rows; }

        public Matrix4x4 inverse
        {
            get
            {
                Num.Matrix4x4.Invert(rows, out Num.Matrix4x4 result);
                return new Matrix4x4(result);
            }
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            Num.Vector4 r = Num.Vector4.Transform(new Num.Vector4(v.x, v.y, v.z, v.w), m.rows);
            return new Vector4 { x = r.X, y = r.Y, z = r.Z, w = r.W };
        }

        public Vector3 MultiplyPoint(Vector3 p) { return Vector3.From(Num.Vector3.Transform(p.ToNumerics(), rows)); }

        /// <summary>Translation, rotation and scale: scale first, then rotate, then move.</summary>
        internal static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            return new Matrix4x4(Num.Matrix4x4.CreateScale(scale.ToNumerics()) * Num.Matrix4x4.CreateFromQuaternion(rotation.value) * Num.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        /// <summary>outer * inner: inner applied first.</summary>
        internal static Matrix4x4 Multiply(Matrix4x4 outer, Matrix4x4 inner) { return new Matrix4x4(inner.rows * outer.rows); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;
        /// <summary>
        /// Deg2Rad is internal here, unlike Unity, where Mathf.Deg2Rad is public.
        /// </summary>
        internal const float Deg2Rad = PI / 180f;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Acos(float f) { return (float)Math.Acos(f); }
        public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
    }
}
