using System;

namespace KPL.Core.Libraries
{
	public class RuntimeHelper
	{
		/// <summary>
		/// Builds an array with every lower bound set to 1, so that program indexes start at 1.
		/// </summary>
		public static System.Array CreateArray(Type elementType, int[] lengths)
		{
			int[] dims = new int[lengths.Length];
			for(int i = 0; i < dims.Length; i++)
			{
				dims[i] = 1;
			}

			Array arr = Array.CreateInstance(elementType, lengths, dims);

			// Value-type elements need no objects; reference types get a fresh instance in every
			// slot, and strings get "" instead of null.
			if(elementType.IsValueType)
			{
				arr.Initialize();
			}
			else
			{
				// Needs a public parameterless constructor on the element type; Activator throws
				// otherwise.
				RuntimeHelper.InitializeElements(arr, elementType, dims, lengths);
			}

			return arr;
		}

		internal static void InitializeElements(Array arr, Type elementType, int[] dims, int[] lengths)
		{
			int[] counts = new int[lengths.Length];
			for(int i = 0; i < counts.Length; i++)
			{
				counts[i] = dims[i];
				if(lengths[i] == 0)
				{
					return;
				}
			}

			// Walks every index tuple like an odometer, last dimension fastest, starting from the
			// all-ones index.
			do
			{
				// initialize array values
				if(elementType.Equals(typeof(string)))
				{
					arr.SetValue("", counts);
				}
				else
				{
					object element = Activator.CreateInstance(elementType);
					arr.SetValue(element, counts);
				}
			}
			while(RuntimeHelper.AdvanceIndex(counts, dims, lengths, counts.Length - 1));
		}

		/// <summary>
		/// Carries into earlier dimensions when one reaches its upper bound, lowerBound+length-1;
		/// returns false once the first dimension overflows.
		/// </summary>
		internal static bool AdvanceIndex(int[] counts, int[] initVals, int[] lengths, int index)
		{
			if(index < 0)
			{
				return false;
			}

			// increment the count for the array at the current position
			if(counts[index] < initVals[index] + lengths[index] - 1)
			{
				counts[index]++;
				return true;
			}

			bool result = AdvanceIndex(counts, initVals, lengths, index - 1);
			if(result)
			{
				// The dimension resets to its lower bound only when an earlier one could advance.
				counts[index] = initVals[index];
			}

			return result;
		}
	}
}
