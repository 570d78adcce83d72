// Stand-in for the PSM SDK (Sce.PlayStation.Core): the math types the game calls, doing real math.
using System;

namespace Sce.PlayStation.Core {

	public struct Vector2 {
		public float X;
		public float Y;

		public Vector2(float x, float y) {
			X = x;
			Y = y;
		}

		public float LengthSquared() { return X * X + Y * Y; }
		public float Length() { return MathF.Sqrt(LengthSquared()); }
		public float Dot(Vector2 v) { return X * v.X + Y * v.Y; }
		public Vector2 Add(Vector2 v) { return this + v; }
		public Vector2 Subtract(Vector2 v) { return this - v; }
		public Vector2 Multiply(float f) { return this * f; }
		public float DistanceSquared(Vector2 v) { return (this - v).LengthSquared(); }
		public float Distance(Vector2 v) { return (this - v).Length(); }

		// a zero vector has no direction and stays zero
		public Vector2 Normalize() {
			float l = Length();
			return l > 0f ? this / l : this;
		}

		// counterclockwise by an angle in radians
		public Vector2 Rotate(float angle) {
			float c = MathF.Cos(angle), s = MathF.Sin(angle);
			return new Vector2(X * c - Y * s, X * s + Y * c);
		}

		// mirrored about the line whose normal is given
		public Vector2 Reflect(Vector2 normal) {
			return this - 2f * Dot(normal) * normal;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return a * f; }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector2 v && this == v; }
		public override int GetHashCode() { return HashCode.Combine(X, Y); }
		public override string ToString() { return "(" + X + ", " + Y + ")"; }
	}

	/// <summary>
	/// This Vector3 holds only its three components, without the arithmetic that the SDK's Vector3
	/// offers.
	/// </summary>
	public struct Vector3 {
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}
	}

	public struct Matrix4 {
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		// orthographic projection of the box onto clip space from -1 to 1
		public static Matrix4 Ortho(float left, float right, float bottom, float top, float near, float far) {
			Matrix4 m = new Matrix4();
			m.M11 = 2f / (right - left);
			m.M22 = 2f / (top - bottom);
			m.M33 = -2f / (far - near);
			m.M41 = -(right + left) / (right - left);
			m.M42 = -(top + bottom) / (top - bottom);
			m.M43 = -(far + near) / (far - near);
			m.M44 = 1f;
			return m;
		}
	}

	public static class FMath {
		public const float PI = MathF.PI;
		public const float PIOVER2 = MathF.PI / 2f;
		public const float PIOVER4 = MathF.PI / 4f;

		public static float Cos(float x) { return MathF.Cos(x); }
		public static float Sin(float x) { return MathF.Sin(x); }
		public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
		public static float Sqrt(float x) { return MathF.Sqrt(x); }
		public static float Abs(float x) { return MathF.Abs(x); }
		public static int Sign(float x) { return x > 0f ? 1 : (x < 0f ? -1 : 0); }
		public static float Floor(float x) { return MathF.Floor(x); }
		public static float Ceiling(float x) { return MathF.Ceiling(x); }
		public static float Round(float x) { return MathF.Round(x); }
		public static float Max(float a, float b) { return MathF.Max(a, b); }
		public static float Min(float a, float b) { return MathF.Min(a, b); }
	}
}
