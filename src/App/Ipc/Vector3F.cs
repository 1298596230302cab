/*
 * A float vector for the simulation's maths that converts to and from Unity's Vector3. It is
 * protobuf-serialised as three fields. Arithmetic returns new vectors, and Normalize alone changes
 * the vector in place.
 */
using System;
using ProtoBuf;

namespace App.Ipc
{
	// Mutable float 3-vector of the simulation; protobuf-serialisable (key streams, track files).
	[ProtoContract]
	public struct Vector3F
	{
		/// <summary>
		/// The member numbers 1, 2 and 3 are the field tags in serialised data, so changing one
		/// means earlier data no longer maps onto these fields.
		/// </summary>
		[ProtoMember(1)]
		public float X;
		[ProtoMember(2)]
		public float Y;
		[ProtoMember(3)]
		public float Z;

		public static readonly Vector3F ZeroVector = new Vector3F(0f, 0f, 0f);
		public static readonly Vector3F UpVector = new Vector3F(0f, 1f, 0f);
		public static readonly Vector3F RightVector = new Vector3F(1f, 0f, 0f);

		public Vector3F(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3F(UnityEngine.Vector3 v) : this(v.x, v.y, v.z)
		{
		}

		public static float Dot(Vector3F a, Vector3F b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3F Cross(Vector3F a, Vector3F b)
		{
			return new Vector3F(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3F Lerp(Vector3F a, Vector3F b, float t)
		{
			// t is not clamped: t = 0.5 gives the midpoint, and t = 2 goes past b.
			return a + (b - a) * t;
		}

		public float Dot(Vector3F v)
		{
			return Dot(this, v);
		}

		public float SqrMagnitude()
		{
			return X * X + Y * Y + Z * Z;
		}

		public float Magnitude()
		{
			return MathF.Sqrt(SqrMagnitude());
		}

		// scales to unit length in place; returns the length it had
		public float Normalize()
		{
			float length = Magnitude();
			// A zero vector is left as it is and 0 is returned, so there is no division by zero.
			if (length > 0f)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
			return length;
		}

		// this vector turned by angle (radians) about axis
		public Vector3F CurveTo(Vector3F axis, float angle)
		{
			// axis is a copy of the caller's vector, so normalising it here leaves the argument
			// unchanged; the rotation formula needs a unit axis.
			axis.Normalize();
			float cos = MathF.Cos(angle);
			// Rodrigues' rotation: turning (1, 0, 0) about (0, 1, 0) by π/2 gives a cos term of
			// about 0, Cross (0, 0, −1) times sin 1, and a zero axis term, so about (0, 0, −1).
			return this * cos + Cross(axis, this) * MathF.Sin(angle) + axis * (Dot(axis, this) * (1f - cos));
		}

		public UnityEngine.Vector3 ToVector3()
		{
			return new UnityEngine.Vector3(X, Y, Z);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Z + ")";
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3F && this == (Vector3F)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
		}

		public static Vector3F operator +(Vector3F a, Vector3F b)
		{
			return new Vector3F(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3F operator -(Vector3F a, Vector3F b)
		{
			return new Vector3F(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3F operator *(Vector3F v, float f)
		{
			return new Vector3F(v.X * f, v.Y * f, v.Z * f);
		}

		public static Vector3F operator *(float f, Vector3F v)
		{
			return new Vector3F(v.X * f, v.Y * f, v.Z * f);
		}

		public static Vector3F operator /(Vector3F v, float f)
		{
			return new Vector3F(v.X / f, v.Y / f, v.Z / f);
		}

		public static bool operator ==(Vector3F a, Vector3F b)
		{
			// Compares exactly, with no tolerance; a vector with a NaN component is unequal even
			// to itself.
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3F a, Vector3F b)
		{
			return !(a == b);
		}
	}
}
