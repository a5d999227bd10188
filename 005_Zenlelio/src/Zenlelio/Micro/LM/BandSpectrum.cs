namespace Zenlelio.Micro.LM
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// Defines the spectrum property of a color or irradiance.
	/// The spectrum is defined by one or more band. Every band
	/// describes a wavelength range. Bands are defined as
	/// <see cref="Band"/> instances. A band spectrum
	/// is immutable
	/// 
	/// Special BandSpectra are zero and one. Please compare to Zero
	/// or One by using the ReferenceEquals method.
	/// </summary>
	public partial class BandSpectrum : IXPersistable
	{
		/// <summary>
		/// A special spectrum defining an infinitely small but positive spectrum value.
		/// </summary>
		public static readonly BandSpectrum Zero;

		/// <summary>
		/// A special spectrum defining an positive spectrum value.
		/// </summary>
		public static readonly BandSpectrum One;

		/// <summary>
		/// Initializes static fields.
		/// </summary>
		static BandSpectrum()
		{
			// Zero and One are compared by reference in Add, Multiply and ToString, so spectra
			// built equal to them are not treated as special.
			Band[] zeroBands = new Band[0];
			Zero = new BandSpectrum(zeroBands);
			One = new BandSpectrum(new Band[] { new Band(Band.MinWavelength, Band.MaxWavelength) });
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BandSpectrum"/>.
		/// </summary>
		/// <param name="bands"></param>
		public BandSpectrum(Band[] bands)
		{
			// The array is kept, not copied; the caller must not change it afterwards.
			this.bands = bands;
		}

		/// <summary>
		/// Returns the definition of the spectrum as an array of bands.
		/// </summary>
		public Band[] Bands
		{
			get { return bands; }
		}

		/// <summary>
		/// Each cell pairs two inputs with the expected sum and product; empty cells are skipped,
		/// and the results are computed but never checked.
		/// </summary>
		public static void TestBandSpectra()
		{
			BandSpectrum[,] spectrum1array = new BandSpectrum[5, 5];
			BandSpectrum[,] spectrum2array = new BandSpectrum[5, 5];
			BandSpectrum[,] spectrum3array = new BandSpectrum[5, 5];
			BandSpectrum[,] spectrum3aarray = new BandSpectrum[5, 5];

			// 1-2    + 3-4 == 1-2 3-4
			// 1-2    * 3-4 == Zero
			spectrum1array[0, 0] = new BandSpectrum(new Band[] { new Band(1, 2) });
			spectrum2array[0, 0] = new BandSpectrum(new Band[] { new Band(3, 4) });
			spectrum3array[0, 0] = new BandSpectrum(new Band[] { new Band(1, 2), new Band(3, 4) });
			spectrum3aarray[0, 0] = new BandSpectrum(new Band[] { });

			// 1-2    + 2-3  == 1-3
			// 1-2    * 2-3  == Zero
			spectrum1array[0, 1] = new BandSpectrum(new Band[] { new Band(1, 2) });
			spectrum2array[0, 1] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[0, 1] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum3aarray[0, 1] = new BandSpectrum(new Band[] { });

			// 1-3    + 2-4  == 1-4
			// 1-3    * 2-4  == 2-3
			spectrum1array[0, 2] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum2array[0, 2] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum3array[0, 2] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum3aarray[0, 2] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 1-3    + 2-3  == 1-3
			// 1-3    * 2-3  == 2-3
			spectrum1array[0, 3] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum2array[0, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[0, 3] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum3aarray[0, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 1-4    + 2-3  == 1-4
			// 1-4    * 2-3  == 2-3
			spectrum1array[0, 4] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum2array[0, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[0, 4] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum3aarray[0, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-3    + 2-4  == 2-4
			// 2-3    * 2-4  == 2-3
			spectrum1array[1, 2] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum2array[1, 2] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum3array[1, 2] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum3aarray[1, 2] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-3    + 2-3  == 2-3
			// 2-3    * 2-3  == 2-3
			spectrum1array[1, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum2array[1, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[1, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3aarray[1, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-4    + 2-3  == 2-4
			// 2-4    * 2-3  == 2-3
			spectrum1array[1, 4] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum2array[1, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[1, 4] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum3aarray[1, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-3    + 1-4  == 1-4
			// 2-3    * 1-4  == 2-3
			spectrum1array[2, 2] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum2array[2, 2] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum3array[2, 2] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum3aarray[2, 2] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-3    + 1-3  == 1-3
			// 2-3    * 1-3  == 2-3
			spectrum1array[2, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum2array[2, 3] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum3array[2, 3] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum3aarray[2, 3] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 2-4    + 1-3  == 1-4
			// 2-4    * 1-3  == 2-3
			spectrum1array[2, 4] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum2array[2, 4] = new BandSpectrum(new Band[] { new Band(1, 3) });
			spectrum3array[2, 4] = new BandSpectrum(new Band[] { new Band(1, 4) });
			spectrum3aarray[2, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });

			// 3-4    + 2-3  == 2-4
			// 3-4    * 2-3  == Zero
			spectrum1array[3, 4] = new BandSpectrum(new Band[] { new Band(3, 4) });
			spectrum2array[3, 4] = new BandSpectrum(new Band[] { new Band(2, 3) });
			spectrum3array[3, 4] = new BandSpectrum(new Band[] { new Band(2, 4) });
			spectrum3aarray[3, 4] = new BandSpectrum(new Band[] { });

			// 3-4    + 1-2  == 1-2, 3-4
			// 3-4    * 1-2  == Zero
			spectrum1array[4, 4] = new BandSpectrum(new Band[] { new Band(3, 4) });
			spectrum2array[4, 4] = new BandSpectrum(new Band[] { new Band(1, 2) });
			spectrum3array[4, 4] = new BandSpectrum(new Band[] { new Band(1, 2), new Band(3, 4) });
			spectrum3aarray[4, 4] = new BandSpectrum(new Band[] { });

			for (int band1 = 0; band1 < 5; band1++)
			{
				for (int band2 = 0; band2 < 5; band2++)
				{
					BandSpectrum spectrum1 = spectrum1array[band1, band2];
					BandSpectrum spectrum2 = spectrum2array[band1, band2];
					BandSpectrum spectrum3 = spectrum3array[band1, band2];
					BandSpectrum spectrum3a = spectrum3aarray[band1, band2];
					if ((spectrum1 != null) && (spectrum2 != null) && (spectrum3 != null) && (spectrum3a != null))
					{
						BandSpectrum sum = spectrum1.Add(spectrum2);
						bool correct0 = sum.IsEqual(spectrum3);
						BandSpectrum product = spectrum1.Multiply(spectrum2);
						bool correct1 = product.IsEqual(spectrum3a);
					}
				}
			}
		}

		/// <summary>
		/// Adds two band spectra.
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="spectrum2"></param>
		/// <returns></returns>
		public static BandSpectrum Add([NotNull] BandSpectrum spectrum1, [NotNull] BandSpectrum spectrum2)
		{
			if (spectrum1 == null)
			{
				throw new ArgumentNullException("spectrum1");
			}

			if (spectrum2 == null)
			{
				throw new ArgumentNullException("spectrum2");
			}

			// Shortcuts test One and Zero by reference; a spectrum equal to One but built
			// separately goes through the sweep below.
			if (spectrum1 == BandSpectrum.One)
			{
				return BandSpectrum.One;
			}
			else if (spectrum1 == BandSpectrum.Zero)
			{
				return spectrum2;
			}
			else if (spectrum2 == BandSpectrum.One)
			{
				return BandSpectrum.One;
			}
			else if (spectrum2 == BandSpectrum.Zero)
			{
				return spectrum1;
			}

			// The sweep expects each band array sorted by Lower with non-overlapping bands, Lower
			// <= Upper.
			Band[] bands1 = spectrum1.bands;
			Band[] bands2 = spectrum2.bands;

			List<Band> sumList = new List<Band>();
			int index1 = 0;
			int index2 = 0;
			int count1 = bands1.Length;
			int count2 = bands2.Length;
			// t1 and t2 record whether the sweep is currently inside a band of the first or second
			// spectrum.
			bool t1 = false;
			bool t2 = false;
			bool beginFound = false;
			Band band1, band2;
			double value1, value2, value;
			double sumLower = Band.MinWavelength;
			double sumUpper = Band.MaxWavelength;
			bool t1Now = false;
			bool t2Now = false;
			while ((index1 < count1) || (index2 < count2))
			{
				if (index1 == count1)
				{
					band2 = bands2[index2];
					value = t2 ? band2.Upper : band2.Lower;
					t1Now = false;
					t2Now = true;
				}
				else if (index2 == count2)
				{
					band1 = bands1[index1];
					value = t1 ? band1.Upper : band1.Lower;
					t1Now = true;
					t2Now = false;
				}
				else
				{
					band1 = bands1[index1];
					band2 = bands2[index2];
					value1 = t1 ? band1.Upper : band1.Lower;
					value2 = t2 ? band2.Upper : band2.Lower;
					if (value1 < value2)
					{
						value = value1;
						t1Now = true;
						t2Now = false;
					}
					else if (value2 < value1)
					{
						value = value2;
						t1Now = false;
						t2Now = true;
					}
					else
					{
						// A shared boundary advances both spectra at once, so touching bands like
						// 1-2 and 2-3 join into 1-3.
						value = value1;
						t1Now = true;
						t2Now = true;
					}
				}

				if (t1Now)
				{
					if (!t1)
					{
						t1 = true;
					}
					else
					{
						t1 = false;
						index1++;
					}
				}

				if (t2Now)
				{
					if (!t2)
					{
						t2 = true;
					}
					else
					{
						t2 = false;
						index2++;
					}
				}

				// A sum band opens when either spectrum is entered and closes only when both are
				// left; e.g. 1-3 plus 2-4 yields 1-4.
				if (!beginFound)
				{
					if (t1 || t2)
					{
						beginFound = true;
						sumLower = value;
					}
				}
				else if (!t1 && !t2)
				{
					beginFound = false;
					sumUpper = value;
					sumList.Add(new Band(sumLower, sumUpper));
				}
			}

			BandSpectrum sum = new BandSpectrum(sumList.ToArray());
			return sum;
		}

		/// <summary>
		/// Multiplies two spectra.
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="spectrum2"></param>
		/// <returns></returns>
		public static BandSpectrum Multiply([NotNull] BandSpectrum spectrum1, [NotNull] BandSpectrum spectrum2)
		{
			if (spectrum1 == null)
			{
				throw new ArgumentNullException("spectrum1");
			}

			if (spectrum2 == null)
			{
				throw new ArgumentNullException("spectrum2");
			}

			// Multiplying by One returns the other spectrum itself, not a copy.
			if (spectrum1 == BandSpectrum.One)
			{
				return spectrum2;
			}
			else if (spectrum1 == BandSpectrum.Zero)
			{
				return BandSpectrum.Zero;
			}
			else if (spectrum2 == BandSpectrum.One)
			{
				return spectrum1;
			}
			else if (spectrum2 == BandSpectrum.Zero)
			{
				return BandSpectrum.Zero;
			}

			Band[] bands1 = spectrum1.bands;
			Band[] bands2 = spectrum2.bands;

			List<Band> productList = new List<Band>();
			int index1 = 0;
			int index2 = 0;
			int count1 = bands1.Length;
			int count2 = bands2.Length;
			bool t1 = false;
			bool t2 = false;
			bool beginFound = false;
			Band band1, band2;
			double value1, value2, value;
			double productLower = Band.MinWavelength;
			double productUpper = Band.MaxWavelength;
			bool t1Now = false;
			bool t2Now = false;
			while ((index1 < count1) || (index2 < count2))
			{
				if (index1 == count1)
				{
					band2 = bands2[index2];
					value = t2 ? band2.Upper : band2.Lower;
					t1Now = false;
					t2Now = true;
				}
				else if (index2 == count2)
				{
					band1 = bands1[index1];
					value = t1 ? band1.Upper : band1.Lower;
					t1Now = true;
					t2Now = false;
				}
				else
				{
					band1 = bands1[index1];
					band2 = bands2[index2];
					value1 = t1 ? band1.Upper : band1.Lower;
					value2 = t2 ? band2.Upper : band2.Lower;
					if (value1 < value2)
					{
						value = value1;
						t1Now = true;
						t2Now = false;
					}
					else if (value2 < value1)
					{
						value = value2;
						t1Now = false;
						t2Now = true;
					}
					else
					{
						value = value1;
						t1Now = true;
						t2Now = true;
					}
				}

				if (t1Now)
				{
					if (!t1)
					{
						t1 = true;
					}
					else
					{
						t1 = false;
						index1++;
					}
				}

				if (t2Now)
				{
					if (!t2)
					{
						t2 = true;
					}
					else
					{
						t2 = false;
						index2++;
					}
				}

				// A product band opens only when both spectra are entered and closes when either
				// is left; e.g. 1-3 times 2-4 yields 2-3, and 1-2 times 2-3 yields no band.
				if (!beginFound)
				{
					if (t1)
					{
						if (t2)
						{
							beginFound = true;
							productLower = value;
						}
					}
				}
				else if (!t1 || !t2)
				{
					beginFound = false;
					productUpper = value;
					productList.Add(new Band(productLower, productUpper));
				}
			}

			BandSpectrum product = new BandSpectrum(productList.ToArray());
			return product;
		}

		/// <summary>
		/// Multiplies a spectrum with a scalar. A band spectrum only tells where it is positive, so
		/// a positive factor leaves it as it is and any other factor gives Zero.
		/// </summary>
		/// <param name="spectrum"></param>
		/// <param name="scalar"></param>
		/// <returns></returns>
		public static BandSpectrum Multiply([NotNull] BandSpectrum spectrum, double scalar)
		{
			if (spectrum == null)
			{
				throw new ArgumentNullException("spectrum");
			}

			return scalar > 0 ? spectrum : BandSpectrum.Zero;
		}

		/// <summary>
		/// Integrates the spectrum.
		/// </summary>
		/// <param name="spectrum"></param>
		/// <returns></returns>
		public static double Integrate(BandSpectrum spectrum)
		{
			if (spectrum == null)
			{
				throw new ArgumentNullException("spectrum");
			}

			// A spectrum whose bands are null is rejected with the same parameter name as a null
			// spectrum.
			if (spectrum.bands == null)
			{
				throw new ArgumentNullException("spectrum");
			}

			double value = 0;
			foreach (Band band in spectrum.bands)
			{
				// Sums band widths without merging, so overlapping bands count twice; e.g. 1-2 and
				// 3-5 gives 3.
				value += band.Upper - band.Lower;
			}
			return value;
		}

		/// <summary>
		/// Returns true if both spectrums have the same definition.
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="spectrum2"></param>
		/// <returns></returns>
		public static bool IsEqual(BandSpectrum spectrum1, BandSpectrum spectrum2)
		{
			if (spectrum1 == null)
			{
				throw new ArgumentNullException("spectrum1");
			}

			if (spectrum2 == null)
			{
				throw new ArgumentNullException("spectrum2");
			}

			// Bands are compared in order, so the same bands listed in another order are not
			// equal.
			int count = spectrum1.bands.Length;

			if (count != spectrum2.Bands.Length)
			{
				return false;
			}

			for (int index = 0; index < count; index++)
			{
				if (!spectrum1.bands[index].Equals(spectrum2.Bands[index]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true if the value is inside one of the spctrum's bands.
		/// </summary>
		/// <param name="spectrum"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsInside(BandSpectrum spectrum, double value)
		{
			if (spectrum == null)
			{
				throw new ArgumentNullException("spectrum");
			}
			foreach (Band band in spectrum.bands)
			{
				// Both bounds are inclusive, so a value on a band edge counts as inside.
				if ((value >= band.Lower) && (value <= band.Upper))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Operator + for BandSpectrum
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="spectrum2"></param>
		/// <returns></returns>
		public static BandSpectrum operator +([NotNull] BandSpectrum spectrum1, [NotNull] BandSpectrum spectrum2)
		{
			return BandSpectrum.Add(spectrum1, spectrum2);
		}

		/// <summary>
		/// Operator * for BandSpectrum
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="spectrum2"></param>
		/// <returns></returns>
		public static BandSpectrum operator *(BandSpectrum spectrum1, BandSpectrum spectrum2)
		{
			return BandSpectrum.Multiply(spectrum1, spectrum2);
		}

		/// <summary>
		/// Operator * for BandSpectrum
		/// </summary>
		/// <param name="spectrum1"></param>
		/// <param name="scalar"></param>
		/// <returns></returns>
		public static BandSpectrum operator *(BandSpectrum spectrum1, double scalar)
		{
			return BandSpectrum.Multiply(spectrum1, scalar);
		}

		/// <summary>
		/// Adds a spectrum.
		/// </summary>
		/// <param name="spectrum"></param>
		/// <returns></returns>
		public BandSpectrum Add(BandSpectrum spectrum)
		{
			return BandSpectrum.Add(this, spectrum);
		}

		/// <summary>
		/// Multiplies with a spectrum.
		/// </summary>
		/// <param name="spectrum"></param>
		/// <returns></returns>
		public BandSpectrum Multiply(BandSpectrum spectrum)
		{
			return BandSpectrum.Multiply(this, spectrum);
		}

		/// <summary>
		/// Multiplies with a scalar.
		/// </summary>
		/// <param name="scalar"></param>
		/// <returns></returns>
		public BandSpectrum Multiply(double scalar)
		{
			return BandSpectrum.Multiply(this, scalar);
		}

		/// <summary>
		/// Integrates the spectrum.
		/// </summary>
		/// <returns></returns>
		public double Integrate()
		{
			return BandSpectrum.Integrate(this);
		}

		public bool IsEqual(BandSpectrum spectrum)
		{
			return BandSpectrum.IsEqual(this, spectrum);
		}

		/// <summary>
		///  Returns true if the value is inside one of the spctrum's bands.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool IsInside(double value)
		{
			return BandSpectrum.IsInside(this, value);
		}

		/// <summary>
		/// ToString()
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if (this == BandSpectrum.Zero)
			{
				return "Zero";
			}
			else if (this == BandSpectrum.One)
			{
				return "One";
			}
			else
			{
				List<string> list = new List<string>();
				foreach (Band band in this.bands)
				{
					list.Add(string.Format("[{0}-{1}]", band.Lower, band.Upper));
				}
				return string.Join(" ", list.ToArray());
			}
		}

		/// <summary>
		/// Describes a band of the spectrum. Please note: this struct is
		/// mutable.
		/// </summary>
		public struct Band
		{
			/// <summary>
			/// The minimum allowed wavelength for application defined spectrums.
			/// </summary>
			public static readonly double MinWavelength = 300;

			/// <summary>
			/// The maximum allowed wavelength for application defined spectrums.
			/// </summary>
			public static readonly double MaxWavelength = 1100;

			/// <summary>
			/// Initializes a new instance of the struct <see cref="Band"/>.
			/// </summary>
			/// <param name="lower"></param>
			/// <param name="upper"></param>
			public Band(double lower, double upper)
			{
				this.lower = lower;
				this.upper = upper;
			}

			/// <summary>
			/// Returns the lower bound of the wavelength.
			/// </summary>
			public double Lower
			{
				get { return this.lower; }
				set { this.lower = value; }
			}

			/// <summary>
			/// Returns the upper bound of the wavelength.
			/// </summary>
			public double Upper
			{
				get { return this.upper; }
				set { this.upper = value; }
			}

			/// <summary>
			/// ToString()
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return string.Format("[{0:F0}..{1:F0}]", this.lower, this.upper);
			}

			#region IXPersistable Members.

			/// <summary>
			/// Initialize the instance from Data.L3Storage.
			/// </summary>
			/// <param name="st"></param>
			public void LoadFromXml(IXStorage st)
			{
				// Attributes that are absent keep the current values, which are 0 for a fresh
				// array element.
				this.Lower = st.GetAttributeValue("Lower", Lower);
				this.Upper = st.GetAttributeValue("Upper", Upper);
			}

			/// <summary>
			/// Saves the instance to Data.L3Storage.
			/// </summary>
			/// <param name="st"></param>
			public void SaveToXml(IXStorage st)
			{
				st.SetAttributeValue("Lower", this.Lower);
				st.SetAttributeValue("Upper", this.Upper);
			}

			#endregion IXPersistable Members.

			private double lower;
			private double upper;
		}

		#region IXPersistable Members.

		/// <summary>
		/// Initialize the instance from Data.L3Storage.
		/// </summary>
		/// <param name="st"></param>
		public void LoadFromXml(IXStorage st)
		{
			IXStorage[] stBands = st.GetElements("Band");
			// Replaces the band array in place, so a loaded spectrum is not immutable.
			this.bands = new Band[stBands.Length];
			for (int index = 0; index < stBands.Length; index++)
			{
				// Must index into the array: Band is a struct, so loading a copy would leave the
				// array unchanged.
				this.bands[index].LoadFromXml(stBands[index]);
			}
		}

		/// <summary>
		/// Saves the instance to Data.L3Storage.
		/// </summary>
		/// <param name="st"></param>
		public void SaveToXml(IXStorage st)
		{
			for (int index = 0; index < this.bands.Length; index++)
			{
				IXStorage stBand = st.AddElement("Band");
				this.bands[index].SaveToXml(stBand);
			}
		}

		#endregion IXPersistable Members.

		private Band[] bands;
	}
}
