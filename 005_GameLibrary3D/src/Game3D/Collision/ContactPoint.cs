/*
 * Holds one collision contact (position, normal, depth) and orders contacts by squared distance
 * from a fixed origin, so an ascending sort puts the nearest contact first.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace Game3D.Collision
{
	internal struct ContactPoint
	{
		public readonly Vector3 Position;
		public readonly Vector3 Normal;
		public readonly float Depth;

		public ContactPoint(Vector3 Position, Vector3 Normal, float Depth)
		{
			this.Position = Position;
			this.Normal = Normal;
			this.Depth = Depth;
		}
	}

	internal class ContactPointDistanceComparer : IComparer<ContactPoint>
	{
		private Vector3 origin;

		public ContactPointDistanceComparer(Vector3 Origin)
		{
			this.origin = Origin;
		}

		#region IComparer<ContactPoint> Members

		public int Compare(ContactPoint x, ContactPoint y)
		{
			// Squared lengths keep the distance order without a square root: lengths 2 and 3
			// compare as 4 and 9.
			float d1 = (x.Position - origin).LengthSq();
			float d2 = (y.Position - origin).LengthSq();
			return d1.CompareTo(d2);
		}

		#endregion
	}
}
