/*
 * Builds arrays whose every dimension starts at index 1. For reference element types it fills
 * every slot, so no element is left null.
 */
using System;

namespace KPL.Core.Libraries
{
	public class RuntimeHelper
	{
		public static System.Array CreateArray(Type elementType, int[] lengths)
		{
			int[] lowerBounds = new int[lengths.Length];
			for(int i = 0; i < lowerBounds.Length; i++)
			{
				lowerBounds[i] = 1;
			}

			Array arr = Array.CreateInstance(elementType, lengths, lowerBounds);

			// Value-type elements already hold their default value after Array.CreateInstance.
			if(elementType.IsValueType)
			{
				arr.Initialize();
			}
			else
			{
				RuntimeHelper.InitializeElements(arr, elementType, lowerBounds, lengths);
			}

			return arr;
		}

		internal static void InitializeElements(Array arr, Type elementType, int[] lowerBounds, int[] lengths)
		{
			// Walks every index tuple like an odometer: with lengths {2,3} it visits
			// (1,1),(1,2),(1,3),(2,1),(2,2),(2,3). A zero length in any dimension means there are
			// no elements, so it returns before any value is set.
			int[] indices = new int[lengths.Length];
			for(int i = 0; i < indices.Length; i++)
			{
				indices[i] = lowerBounds[i];
				if(lengths[i] == 0)
				{
					return;
				}
			}

			do
			{
				// initialize array values
				if(elementType.Equals(typeof(string)))
				{
					arr.SetValue("", indices);
				}
				else
				{
					object element = Activator.CreateInstance(elementType);
					arr.SetValue(element, indices);
				}
			}
			while(RuntimeHelper.AdvanceIndex(indices, lowerBounds, lengths, indices.Length - 1));
		}

		/// <summary>
		/// Increments the last dimension. When that dimension is at its upper bound, it carries
		/// into the previous one and resets this one to its lower bound. It returns false once the
		/// carry runs past dimension 0, which ends the walk.
		/// </summary>
		internal static bool AdvanceIndex(int[] indices, int[] lowerBounds, int[] lengths, int index)
		{
			if(index < 0)
			{
				return false;
			}

			// increment the count for the array at the current position
			if(indices[index] < lowerBounds[index] + lengths[index] - 1)
			{
				indices[index]++;
				return true;
			}

			bool result = AdvanceIndex(indices, lowerBounds, lengths, index - 1);
			if(result)
			{
				indices[index] = lowerBounds[index];
			}

			return result;
		}
	}
}
