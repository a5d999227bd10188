/*
 * Holds one axis's integer index table together with a lower bound and an inner size, so kernels
 * can address entries that lie before the start of the inner range. The indexer adds LowerBound to
 * its argument, so an index of -LowerBound reaches array element 0, and valid arguments run from
 * -LowerBound to size - LowerBound - 1.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Construction structure for pyramid or wavelet coordinate lookup table
	/// </summary>
	public struct CoordinateLookup
	{
		/// <summary>
		/// Initializes a new instance of the CoordinateLookup struct.
		/// </summary>
		/// <param name="size">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="lowerBound">
		/// A <see cref="System.Int32"/>
		/// </param>
		public CoordinateLookup(int size, int lowerBound)
		{
			lookupArray = new int[size];
			this.lowerBound = lowerBound;
			// The inner size assumes equal bounds on both sides: size 20 with lowerBound 4 gives
			// 20 - 8 = 12.
			this.innerSize = size - (lowerBound << 1);
		}
		
		/// <summary>
		/// Initializes a new instance of the CoordinateLookup struct.
		/// </summary>
		/// <param name="size">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="lowerBound">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="innerSize">
		/// A <see cref="System.Int32"/>
		/// </param>
		public CoordinateLookup(int size, int lowerBound, int innerSize)
		{
			lookupArray = new int[size];
			this.lowerBound = lowerBound;
			this.innerSize = innerSize;
		}
		
		private int[] lookupArray;
		
		/// <summary>
		/// Gets the lookup array.
		/// </summary>
		public int[] LookupArray
		{
			get
			{
				return lookupArray;
			}
		}
		
		
		private int lowerBound;
		
		/// <summary>
		/// Gets the lower bound.
		/// </summary>
		public int LowerBound
		{
			get
			{
				return lowerBound;
			}
		}
		
		private int innerSize;	
		/// <summary>
		/// Gets the inner size.
		/// </summary>
		public int InnerSize
		{
			get
			{
				return innerSize;
			}
		}
		
		/// <summary>
		/// Gets the lookup value at the specified index relative to the lower bound.
		/// </summary>
		/// <param name="i">
		/// A <see cref="System.Int32"/>
		/// </param>
		public int this[int i]
		{
			get
			{
				// Out-of-range arguments throw IndexOutOfRangeException, and a default-constructed
				// struct has a null array, which throws NullReferenceException.
				return this.lookupArray[this.lowerBound + i];
			}
		}
	}
}
