// Stand-in for Unity's Quaternion: a rotation, made from Euler angles in degrees (applied z, then
// x, then y), combined with *, inverted, and applied to vectors.
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity {
			get { return new Quaternion (0f, 0f, 0f, 1f); }
		}

		static Quaternion Axis (float degrees, float ax, float ay, float az)
		{
			double half = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin (half);
			return new Quaternion (ax * s, ay * s, az * s, (float)Math.Cos (half));
		}

		public static Quaternion Euler (float x, float y, float z)
		{
			return Axis (y, 0, 1, 0) * Axis (x, 1, 0, 0) * Axis (z, 0, 0, 1);
		}

		public static Quaternion Euler (Vector3 euler)
		{
			return Euler (euler.x, euler.y, euler.z);
		}

		public static Quaternion Inverse (Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f)
				return identity;
			return new Quaternion (-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion operator * (Quaternion a, Quaternion b)
		{
			return new Quaternion (
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			Quaternion r = q * new Quaternion (v.x, v.y, v.z, 0f) * new Quaternion (-q.x, -q.y, -q.z, q.w);
			return new Vector3 (r.x, r.y, r.z);
		}
	}
}
