/*
 * Defines integer and floating-point 2D point value types with coordinate-wise equality, plus
 * matching Equals and hash overrides.
 */
using System;
using System.Drawing;

namespace taltetix.Imagine
{
	[Serializable]
	public struct Point
	{
		public int X;
		public int Y;

		public Point(int x, int y)
			: this()
		{
			X = x;
			Y = y;
		}

		public static bool operator ==(Point p1, Point p2)
		{
			return (p1.X == p2.X) && (p1.Y == p2.Y);
		}

		public static bool operator !=(Point p1, Point p2)
		{
			return !(p1 == p2);
		}

		public override bool Equals(object obj)
		{
			if ((obj == null) || !(obj is Point))
				return false;

			return this == (Point)obj;
		}

		public override int GetHashCode()
		{
			// Mixes the product with both remainders, skipping a remainder whose divisor is zero;
			// (3, 4) hashes to 12 + 3 + 1 = 16. Swapped coordinates give equal hashes, and Equals
			// still tells them apart.
			return (X * Y) + ((Y != 0) ? (X % Y) : 0) + ((X != 0) ? (Y % X) : 0);
		}
	}

	[Serializable]
	public struct PointF
	{
		public float X;
		public float Y;

		public PointF(float x, float y)
			: this()
		{
			X = x;
			Y = y;
		}

		public static bool operator ==(PointF p1, PointF p2)
		{
			return (p1.X == p2.X) && (p1.Y == p2.Y);
		}

		public static bool operator !=(PointF p1, PointF p2)
		{
			return !(p1 == p2);
		}

		public override bool Equals(object obj)
		{
			if ((obj == null) || !(obj is PointF))
				return false;

			return this == (PointF)obj;
		}

		public override int GetHashCode()
		{
			// Uses the same mix as Point, computed in floating point and truncated to int.
			return (int)((X * Y) + (X % Y) + (Y % X));
		}
	}
}
