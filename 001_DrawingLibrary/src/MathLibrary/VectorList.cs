namespace MathLibrary
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using KPL.Core.Libraries;
	using KPL.Extensibility;

	/// <summary>
	/// A list of Vectors
	/// </summary>
	[NamespaceAlias("Math")]
	[Extension]
	public class VectorList : IEnumerable
	{
		#region Public Functions
		/// <summary>
		/// Creates a new, empty VectorList
		/// </summary>
		public VectorList()
		{
			// Public index-based members are 1-based, and valid indexes run from 1 to Count.
			Vectors = new List<Vector>();
		}

		/// <summary>
		/// Creates a new VectorList containing all the passed Vectors
		/// </summary>
		/// <param name="Points">A List of Vector to add</param>
		internal VectorList(IEnumerable<Vector> Points)
		{
			// Stores the given vectors without calling Clone, unlike Add.
			Vectors = new List<Vector>(Points);
		}

		/// <summary>
		/// The number of Vectors in the list.
		/// </summary>
		public Int32 Count
		{
			get
			{
				return this.Vectors.Count;
			}
		}

		/// <summary>
		/// Creates a deep copy of the current Vector List
		/// </summary>
		/// <returns>A duplicate VectorList object with identical data to the current one</returns>
		public VectorList Clone()
		{
			VectorList Result = new VectorList();
			
			for (int Count = 0; Count < this.Vectors.Count; Count++)
			{
				// Every element goes through Clone, and Add clones again.
				Result.Add(this.Vectors[Count].Clone());
			}

			return Result;
		}

		/// <summary>
		/// Sets the Vector at the Specified location in the list to the passed Vector.
		/// </summary>
		/// <param name="Index">The location in the list to replace.</param>
		/// <param name="Value">The Vector to set the element to.</param>
		public void SetItem(Int32 Index, Vector Value)
		{
			// Index 1 maps to Vectors[0]; 0, negatives and anything above Count throw.
			if (Index < 1 || Index > this.Vectors.Count)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("VectorList", "IndexOutOfRange", "Index {0} is out of range", new Object[] { Index }));
			}

			this.Vectors[Index - 1] = Value.Clone();
		}

		/// <summary>
		/// Gets the Vector at the specified location in the List.
		/// </summary>
		public Vector Item(Int32 Index)
		{
			if (Index < 1 || Index > this.Vectors.Count)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("VectorList", "IndexOutOfRange", "Index {0} is out of range", new Object[] { Index }));
			}

			// Returns the stored element itself, while SetItem, Add and Insert store clones.
			return this.Vectors[Index - 1];
		}

		/// <summary>
		/// Removes all elements from the list.
		/// </summary>
		public void Clear()
		{
			this.Vectors.Clear();
		}

		/// <summary>
		/// Adds the passed Vector to the end of the list.
		/// </summary>
		public void Add(Vector Vector)
		{
			this.Vectors.Add(Vector.Clone());
		}

		/// <summary>
		/// Adds a User Defined Vector onto the end of the list
		/// </summary>
		internal void AddXY(Double X, Double Y)
		{
			// The vector is newly built here, so no Clone is needed.
			this.Vectors.Add(new Vector(X, Y));
		}

		/// <summary>
		/// Adds all the Vectors in a AVectorList to the end of the list.
		/// </summary>
		/// <param name="List">The list whose Vectors are added</param>
		public void AddList(VectorList List)
		{
			// List must not be this list: Add changes the list being enumerated, and the
			// enumerator then throws InvalidOperationException.
			foreach (Vector Vector in List)
			{
				this.Add(Vector);
			}
		}

		/// <summary>
		/// Inserts the passed Vector at the specified location.
		/// </summary>
		public void Insert(Int32 Index, Vector Value)
		{
			// The range is 1 to Count, so an empty list rejects every Insert. Appending past the
			// end needs Add.
			if (Index < 1 || Index > this.Vectors.Count)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("VectorList", "IndexOutOfRange", "Index {0} is out of range", new Object[] { Index }));
			}

			this.Vectors.Insert(Index - 1, Value.Clone());
		}

		/// <summary>
		/// Removes all instances of the passed Vector if it exists.
		/// </summary>
		public void Remove(Vector Vector)
		{
			// Walks backwards so RemoveAt does not skip a following match. Matching uses
			// Vector.Equals.
			for (int Position = this.Vectors.Count - 1; Position >= 0; Position--)
			{
				if (this.Vectors[Position].Equals(Vector))
				{
					this.Vectors.RemoveAt(Position);
				}
			}
		}

		/// <summary>
		/// Reverses the order of the elements in the list.
		/// </summary>
		public void Reverse()
		{
			this.Vectors.Reverse();
		}

		/// <summary>
		/// Removes the item at the specified location.
		/// </summary>
		/// <returns>The Vector that was removed from the list</returns>
		public Vector RemoveAt(int Index)
		{
			if (Index < 1 || Index > this.Vectors.Count)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("VectorList", "IndexOutOfRange", "Index {0} is out of range", new Object[] { Index }));
			}

			Vector ReturnValue = this.Vectors[Index - 1];

			this.Vectors.RemoveAt(Index - 1);

			return ReturnValue;
		}

		/// <summary>
		/// Determines whether the list contains the passed Vector or not.
		/// </summary>
		/// <returns>Whether or not the list contains the Vector or not</returns>
		public Boolean Contains(Vector Vector)
		{
			// Uses the default equality comparer, so it matches the same way Remove does.
			return this.Vectors.Contains(Vector);
		}
		#endregion

		#region Private Members

		internal List<Vector> Vectors;

		[HiddenMember]
		public Vector[] items
		{
			get
			{
				// Returns a new array on every read; replacing its slots does not change the list.
				return this.Vectors.ToArray();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Vectors.GetEnumerator();
		}
		#endregion
	}
}
