// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using S = System.MathF;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => default;
		public static Vector2 one => new(1, 1);
		public float magnitude => S.Sqrt(x * x + y * y);
		public float sqrMagnitude => x * x + y * y;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
	}

	[Serializable]
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => default;
		public static Vector3 one => new(1, 1, 1);
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 right => new(1, 0, 0);
		public static Vector3 forward => new(0, 0, 1);
		/// <summary>
		/// Read-only here, and any index other than 0 or 1 gives z; Unity's indexer can also be
		/// written and throws IndexOutOfRangeException outside 0 to 2.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => S.Sqrt(sqrMagnitude);
		public float sqrMagnitude => x * x + y * y + z * z;
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) { var d = Dot(n, n); return d < 1e-10f ? v : v - n * (Dot(v, n) / d); }
		public static Vector3 Min(Vector3 a, Vector3 b) => new(S.Min(a.x, b.x), S.Min(a.y, b.y), S.Min(a.z, b.z));
		public static Vector3 Max(Vector3 a, Vector3 b) => new(S.Max(a.x, b.x), S.Max(a.y, b.y), S.Max(a.z, b.z));
		public static Vector3 MoveTowards(Vector3 a, Vector3 b, float d) { var v = b - a; var m = v.magnitude; return m <= d || m == 0 ? b : a + v / m * d; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
	}

	[Serializable]
	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Vector4 operator +(Vector4 a, Vector4 b) => new(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static Vector4 operator *(Vector4 a, float d) => new(a.x * d, a.y * d, a.z * d, a.w * d);
		public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0);
		public static implicit operator Vector3(Vector4 v) => new(v.x, v.y, v.z);
	}

	[Serializable]
	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new(0, 0, 0, 1);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}
		/// <summary>
		/// This compares the absolute dot product, so a rotation and its negation count as equal
		/// here; Unity compares the plain dot product, so it calls them unequal.
		/// </summary>
		public static bool operator ==(Quaternion a, Quaternion b) => S.Abs(Dot(a, b)) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
		public static Quaternion AngleAxis(float a, Vector3 axis)
		{
			var n = axis.normalized; var h = a * Mathf.Deg2Rad / 2; var s = S.Sin(h);
			return new(n.x * s, n.y * s, n.z * s, S.Cos(h));
		}
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
				float m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m20 = 2 * (x * z - w * y), m00 = 1 - 2 * (y * y + z * z);
				float ex = S.Asin(Mathf.Clamp(-m12, -1, 1)), ey, ez = 0;
				if (S.Abs(m12) < 0.99999f) { ey = S.Atan2(m02, m22); ez = S.Atan2(m10, m11); }
				else ey = S.Atan2(-m20, m00);
				static float D(float r) => Mathf.Repeat(r * Mathf.Rad2Deg, 360);
				return new(D(ex), D(ey), D(ez));
			}
		}
		public static Quaternion LookRotation(Vector3 f, Vector3 up)
		{
			f = f.normalized;
			if (f == Vector3.zero) return identity;
			var r = Vector3.Cross(up, f).normalized;
			if (r == Vector3.zero) r = Vector3.Cross(S.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized;
			var u = Vector3.Cross(f, r);
			float t = r.x + u.y + f.z;
			if (t > 0) { var s = S.Sqrt(t + 1) * 2; return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
			if (r.x > u.y && r.x > f.z) { var s = S.Sqrt(1 + r.x - u.y - f.z) * 2; return new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
			if (u.y > f.z) { var s = S.Sqrt(1 + u.y - r.x - f.z) * 2; return new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
			{ var s = S.Sqrt(1 + f.z - r.x - u.y) * 2; return new((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s); }
		}
		public static Quaternion LookRotation(Vector3 f) => LookRotation(f, Vector3.up);
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			var d = Dot(a, b);
			if (d < 0) { d = -d; b = new(-b.x, -b.y, -b.z, -b.w); }
			float ka = 1 - t, kb = t;
			if (d < 0.9995f) { var th = S.Acos(d); var s = S.Sin(th); ka = S.Sin(ka * th) / s; kb = S.Sin(t * th) / s; }
			var q = new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);
			var m = S.Sqrt(Dot(q, q));
			return new(q.x / m, q.y / m, q.z / m, q.w / m);
		}
	}

	/// A 4x4 matrix kept as its four columns.
	public struct Matrix4x4
	{
		Vector4 c0, c1, c2, c3;
		public static Matrix4x4 TRS(Vector3 p, Quaternion r, Vector3 s) => new()
		{ c0 = r * Vector3.right * s.x, c1 = r * Vector3.up * s.y, c2 = r * Vector3.forward * s.z, c3 = new(p.x, p.y, p.z, 1) };
		public static Vector4 operator *(Matrix4x4 m, Vector4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new() { c0 = a * b.c0, c1 = a * b.c1, c2 = a * b.c2, c3 = a * b.c3 };
		public Vector3 MultiplyPoint(Vector3 p) { var v = this * new Vector4(p.x, p.y, p.z, 1); return (Vector3)v / v.w; }
	}

	public static class Mathf
	{
		public const float PI = S.PI, Infinity = float.PositiveInfinity, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
		public static float Sin(float f) => S.Sin(f);
		public static float Cos(float f) => S.Cos(f);
		public static float Atan2(float y, float x) => S.Atan2(y, x);
		public static float Abs(float f) => S.Abs(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Pow(float f, float p) => S.Pow(f, p);
		public static float Floor(float f) => S.Floor(f);
		public static int FloorToInt(float f) => (int)S.Floor(f);
		public static int CeilToInt(float f) => (int)S.Ceiling(f);
		public static int RoundToInt(float f) => (int)S.Round(f);
		public static float Sign(float f) => f >= 0 ? 1 : -1;
		public static float Clamp(float v, float a, float b) => v < a ? a : v > b ? b : v;
		public static int Clamp(int v, int a, int b) => v < a ? a : v > b ? b : v;
		public static float Clamp01(float v) => Clamp(v, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Repeat(float t, float l) => Clamp(t - Floor(t / l) * l, 0, l);
		public static float DeltaAngle(float a, float b) { var d = Repeat(b - a, 360); return d > 180 ? d - 360 : d; }
		public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
	}

	[Serializable]
	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new(1, 1, 1);
		public static Color black => new(0, 0, 0);
		public static Color clear => new(0, 0, 0, 0);
	}

	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
		public Rect(Vector2 p, Vector2 s) : this(p.x, p.y, s.x, s.y) { }
		public Vector2 min => new(xMin, yMin);
		public Vector2 max => new(xMax, yMax);
		/// <summary>
		/// This takes the smaller edge, so a negative width still gives an ordinary range here. In
		/// Unity, xMin is x and xMax is x plus width, so Contains(Vector2) on such a rect finds
		/// nothing.
		/// </summary>
		public float xMin => Mathf.Min(x, x + width);
		public float xMax => Mathf.Max(x, x + width);
		public float yMin => Mathf.Min(y, y + height);
		public float yMax => Mathf.Max(y, y + height);
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public static Rect MinMaxRect(float a, float b, float c, float d) => new(a, b, c - a, d - b);
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 c, Vector3 size) { center = c; extents = size / 2; }
		public Vector3 size => extents * 2;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		public void Encapsulate(Vector3 p)
		{
			Vector3 a = Vector3.Min(min, p), b = Vector3.Max(max, p);
			extents = (b - a) / 2;
			center = a + extents;
		}
		public bool IntersectRay(Ray r, out float d)
		{
			float lo = float.NegativeInfinity, hi = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float o = r.origin[i], v = r.direction[i], a = min[i], b = max[i];
				if (S.Abs(v) < 1e-8f) { if (o < a || o > b) { d = 0; return false; } continue; }
				float t1 = (a - o) / v, t2 = (b - o) / v;
				lo = S.Max(lo, S.Min(t1, t2)); hi = S.Min(hi, S.Max(t1, t2));
			}
			d = lo < 0 ? 0 : lo;
			return hi >= S.Max(lo, 0);
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 o, Vector3 d) { origin = o; direction = d.normalized; }
		public Vector3 GetPoint(float d) => origin + direction * d;
	}

	public static class Random
	{
		static System.Random r = new();
		/// <summary>
		/// This seeds a System.Random, so the same seed gives different numbers here than in Unity.
		/// </summary>
		public static void InitState(int seed) => r = new System.Random(seed);
		public static int Range(int a, int b) => b <= a ? a : r.Next(a, b);
		/// <summary>
		/// NextDouble stays below 1, so this and value never return their maximum here. Unity
		/// documents float Range and value as including the maximum.
		/// </summary>
		public static float Range(float a, float b) => a + (float)r.NextDouble() * (b - a);
		public static float value => (float)r.NextDouble();
	}
}
