/*
 * Converts frequency-domain image data into a viewable spectrum image. Execute locks the input and
 * output images and hands their data to ExecuteOnData. For complex input, ExecuteOnData either
 * copies the data or maps each pixel to phase or squared magnitude. For real-transform input, it
 * expands half-width conjugate-symmetric data along X, Y or both into the output. In every case
 * the output is then block-shifted in place so that zero frequency sits at the image centre.
 * GetBounds, GetScaling and GetDisplaySetting describe that output to the host, while the private
 * Spectrum overloads convert rows for gray and BGR pixels at float, 8-bit and 16-bit depth, using
 * Phase or a table built by GetSuccApprxTable and searched by SuccApprx.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Generates an image from a FHT, DHT or FHT2 input that can be used to inspect the spectrum.
	/// </summary>
	/// <remarks>
	/// <para>
	///	<note type='import'>
	/// This primitive only handles widts tiling.
	/// </note>
	/// </para>
	/// <para>						 
	/// In order to use the function the handedness of the transform needst to be known.
	/// </para>
	/// <list type="ordered">				
	///		<item> every pixel (x,y), except at x=0|y=0, has a matching pixel (-x, -y) </item>						 
	///		<item> the negative half is a mirror of the upper half - all left + upper pixels have matches at right ba left </item>
	///		<item> near right-handed transform: the mirroring near the x=0/y=0 corners is 'negative'
	///			      -> in near right-handed FHT: x2=y2=N/2
	///			      -> in near right-handed FHT2: x2=y2=N/2
	///		  </item>
	///		<item> near left-handed transforms: the mirroring near the x=0/y=0 corners is 'positive'
	///		      -> DHT: x2=y2=N/2 
	///		      -> HARTLEY: x2=y2=N/2 + DC
	///		</item>
	///	</list>
	///	<para>
	///	Output is scaled to [0 .. 255] (0x00 .. 0xff)
	///	</para>
	///	<para>
	///	Phase are preprocessed to allow for the lower dynamic range of an octed.
	///	</para>
	/// </remarks>
	public partial class Spectrum2d : ImageProcessingPrimitive2d1In1Out
	{
		#region construction 

		/// <summary>
		/// Initializes an instance of the <see cref="Spectrum2d"/> class.
		/// </summary>
		public Spectrum2d() { }

		/// <summary>
		/// Initializes an instance of the <see cref="Spectrum2d"/> class
		/// with specified input and output images.
		/// </summary>
		/// <param name="input">The input image.</param>
		/// <param name="output">The output image.</param>
		public Spectrum2d(Image2d input, Image2d output)
			: base(input, output) { }

		#endregion construction

		#region properties

		/// <summary>
		/// Gets or sets the dimension into which the input is tiled.
		/// </summary>
		public ProcessingDimensions TilingDimension { get; set; }

		/// <summary>
		/// Get sand sets the dimension(s) in which the fft is performed.
		/// </summary>
		public ProcessingDimensions ProcessingDimension { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates whether the eventually tiled input needs to be treated as even or odd.
		/// </summary>
		public TileContext TileContext { get; set; }

		/// <summary>
		/// Get or sets the conversion mode.
		/// </summary>
		public SpectrumKind Mode { get; set; }

		/// <summary>
		/// Use to inform the processing that the input is in nimagej compliant format, i.e. zero frequency is not the
		/// typical fft origin but center of the field.
		/// </summary>
		public object ZeroFrequency { get; set; }

		/// <summary>
		/// Get or sets a flag wether the inputis a real or complex transform, but never a packed
		/// complex transform.
		/// </summary>
		public bool IsComplexTransform { get; set; }

		#endregion properties

		#region primitives virtual method re-implementation

		/// <summary>
		/// Executes the function on images passed as the <see cref="ImageProcessingPrimitive2d1In1Out.Input"/> and 
		/// <see cref="ImageProcessingPrimitive2d1In1Out.Output"/> properties and stores the result in the
		/// <see cref="ImageProcessingPrimitive2d1In1Out.Output"/> image.
		/// </summary>
		public override void Execute()
		{
			// Holds an ImageDataLock on both images while the data is processed; the using block
			// disposes it even if ExecuteOnData throws.
			using (var idLock = new ImageDataLock(Input, Output))
			{
				// All work, including the final centring shift, happens in ExecuteOnData, which
				// writes into the output data.
				this.ExecuteOnData(Input.Data, Output.Data);
			}
		}

		/// <summary>
		/// Executes the function on the parameters passed in set appropriately before call.
		/// </summary>
		/// <param name="inputData">	The input data. </param>
		/// <param name="outputData">	Information describing the output. </param>
		public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
			// xi and xo are the input and output row widths; they differ when the input holds only
			// a half-width conjugate-symmetric spectrum, for example 257 input columns expanding
			// to 512 output columns as GetBounds computes.
			int xi = inputData.width;
			int xo = outputData.width;
			int yi = inputData.height;
			// Taken from the output pixel type; only the Y expansion uses it, and in the X|Y case
			// that expansion reads and writes output rows.
			int bytesPerPixel = PixelHelper.GetBytesPerPixel(outputData.PixelType);

			// Complex input is converted pixel by pixel, while real-transform input is expanded
			// from its half-width form; both paths end with the same centring shift below.
			if (this.IsComplexTransform)
			{
				// Already in spectrum domain -> complex, no phase shift
				switch (this.Mode)
				{
					// Complex mode copies the data unchanged, so only the centring shift acts on
					// it afterwards.
					case SpectrumKind.Complex:
						Copy2d.Execute(inputData, outputData);
						break;

					default:
						// The flag test accepts X alone as well as X together with Y.
						if ((this.TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X)
						{
							if (PixelHelper.GetIsColor(inputData.PixelType))
							{
								// The whole image is passed as one row of yi*xi pixels with
								// conjExpandX false, so every pixel is converted independently in
								// memory order, the buffer is treated as contiguous and xo plays
								// no part on this path; colour input goes to per-channel float
								// output.
								this.Spectrum((Bgr192ComplexFloatPixel*)inputData.GetDataBuffer(), (Bgr96FloatPixel*)outputData.GetDataBuffer(), yi * xi, yi * xo, false, this.Mode);
							}
							else
							{
								// Gray counterpart: each complex pixel becomes one float, either
								// its phase in degrees or re²+im².
								this.Spectrum((Gray64ComplexFloatPixel*)inputData.GetDataBuffer(), (float*)outputData.GetDataBuffer(), yi * xi, yi * xo, false, this.Mode);
							}
						}
						else
						{
							// Still give the result agreed upon as per documentation: copy spectrum 2d into image 2d
							Copy2d.Execute(inputData, outputData);
						}
						break;
				}
			}
			else
			{
				// Take care of potential conjugate half sized space, i.e. fht/dht/fht2/dht2
				if (this.TilingDimension == ProcessingDimensions.X)
				{
					// The X expansion reads half-width input rows and writes full-width output
					// rows, which is why it needs both pixel types and both widths.
					this.ConjugateExpandX((byte**)inputData.dataLines, (byte**)outputData.dataLines, inputData.PixelType, outputData.PixelType, xi, xo, yi);
				}
				else if (this.TilingDimension == ProcessingDimensions.Y)
				{
					// With Y tiling alone, rows are rebuilt from the input into the output using
					// the output's bytes per pixel.
					this.ConjugateExpandY((byte**)inputData.dataLines, (byte**)outputData.dataLines, bytesPerPixel, yi);
				}
				else if (this.TilingDimension == (ProcessingDimensions.X | ProcessingDimensions.Y))
				{
					// X must run first because it fills the output, and the Y expansion on the
					// next line then works on that output; in the reverse order, Y would mirror
					// rows that have not been written yet.
					this.ConjugateExpandX((byte**)inputData.dataLines, (byte**)outputData.dataLines, inputData.PixelType, outputData.PixelType, xi, xo, yi);
					// Source and destination are the same output row table here, so the Y step is
					// in place. Any other TilingDimension value writes nothing on the real path,
					// and the output keeps its previous content.
					this.ConjugateExpandY((byte**)outputData.dataLines, (byte**)outputData.dataLines, bytesPerPixel, yi);
				}
			}

			// Now, shift the spectrum to zero at image center
			BlockShift2d bs = new BlockShift2d()
			{
				IsInvers = false,
				TilingDimension = this.TilingDimension,
				ProcessingDimension = this.ProcessingDimension
			};

			// Runs in place on the output for every branch, including the plain copies, with
			// IsInvers false and the same tiling and processing dimensions as this primitive.
			bs.ExecuteOnData(outputData, outputData);
		} // ExecuteOnData

		/// <summary>
		/// Calculates scaling.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		/// <returns></returns>
		public override Zenlelio.Micro.Document.Scaling GetScaling(Imaging.ImageDocument referenceImage)
		{
			// Works on a Clone() of the reference scaling so the output axis origins can be
			// changed.
			var scaling = referenceImage.Metadata.Scaling.Clone();

			// DFT parameters of the reference, used here only for the optional reference width.
			var idft = FFTHelpers.GetDFTParameter(referenceImage);

			if ((this.ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X)
			{
				// 360d wrap around, thus there is a zero-overhang on (nx2+1)/2 * 2 pixels
				var m = referenceImage.Bounds.SizeX;
                
				// When the full transform width is known, the half-width column count is
				// RefWidth/2+1 truncated: RefWidth 512 gives 257, and RefWidth 511 gives 256.
				if (idft.HasRefWidth)
				{
					m = (int)((idft.RefWidth.Value / 2.0) + 1.0);
				}
				// The origin is placed half a pixel before m, so m = 257 puts the X origin at
				// 256.5; without a reference width, m is the current SizeX.
				scaling["X"].Origin = m - 0.5;
			}
			else
			{
				// Without X processing, the X origin returns to the subset start, but only if an X
				// axis exists.
				if (scaling.Items.Contains("X"))
				{
					scaling["X"].Origin = referenceImage.Bounds.StartX;
				}
			}

			// bPointUnit is set only for PSF documents whose PSF type has the
			// BoundaryConditionsSet bit, and it only matters in the non-Y branch below.
			bool bPointUnit = false;

			// Because && short-circuits, the PSF metadata is read only for documents whose subtype
			// is "PSF".
			if ((referenceImage.DocumentSubType == "PSF") && referenceImage.Metadata.Information.Processing.PSF.HasType)
			{
				var st = referenceImage.Metadata.Information.Processing.PSF.Type;
				bool bBoundaryConditionsSet = ((st & Processing.PsfTypes.BoundaryConditionsSet) != 0);
				if (bBoundaryConditionsSet)
				{
					bPointUnit = true;
				}
			}
            
			if ((this.ProcessingDimension & ProcessingDimensions.Y) == ProcessingDimensions.Y)
			{
				// yO is 0.5 for even SizeY and 0 for odd SizeY, so 512 rows give 256 − 0.5 and 511
				// rows give 255.5 − 0, both a Y origin of 255.5.
				double yO = (referenceImage.Bounds.SizeY + 1) % 2 * 0.5;
				scaling["Y"].Origin = ((referenceImage.Bounds.SizeY / 2.0) - yO);
				// Direction -1 reverses the Y axis of the centred spectrum.
				scaling["Y"].Direction = -1;
			}
			else
			{
				if (scaling.Items.Contains("Y"))
				{
					// For PSF data with boundary conditions set, the Y origin and direction are
					// left as cloned.
					if (!bPointUnit)
					{
						scaling["Y"].Origin = referenceImage.Bounds.StartY;
						scaling["Y"].Direction = 1;
					}
				}
			}

			return scaling;
		} // GetScaling

		/// <summary>
		/// Calculates the output bounds.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		/// <returns></returns>
		public override SubsetBounds GetBounds(Imaging.ImageDocument referenceImage)
		{
			// Starts from a Clone() of the reference bounds; only SizeX can change, and SizeY is
			// written back as it was.
			var bounds = referenceImage.Bounds.Clone();

			var sizeX = bounds.SizeX;
			var sizeY = bounds.SizeY;

			if ((this.ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X)
			{
				// 360d wrap around, thus there is a zero-overhang on (nx2+1)/2 * 2 pixels
				var idft = FFTHelpers.GetDFTParameter(referenceImage);

				if (idft.HasRefWidth)
				{
					// A known full width takes priority, and GetScaling reads the same RefWidth,
					// so bounds and X origin agree: 512 wide with origin 256.5.
					sizeX = idft.RefWidth.Value;
				}
				else
				{
					// Otherwise the half width is taken as N/2+1, so N = (SizeX−1)·2 and 257
					// columns give 512; 256 columns give 510, so a 511-wide original comes back
					// only through RefWidth.
					sizeX = (bounds.SizeX - 1) * 2;
				}
			}

			bounds.SizeX = sizeX;
			bounds.SizeY = sizeY;

			return bounds;
		} // GetBounds

		/// <summary>
		/// Returns a flag that specifies whether this instance supports the specified input pixel type.
		/// </summary>
		/// <param name="pixelType"></param>
		/// <returns></returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Every pixel type except RGB8 is accepted.
			return (pixelType != PixelType.Bgr24);
		}

		/// <summary>
		/// Gets the display setting.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		/// <returns></returns>
		public override DisplaySetting GetDisplaySetting(Imaging.ImageDocument referenceImage)
		{
			// Works on a Clone() of the reference display setting.
			var displaySetting = referenceImage.Metadata.DisplaySetting.Clone();

			// The data mapping is reset with the arguments 0 and 1, and the other settings carried
			// by the clone are returned as they are.
			displaySetting.ResetDataMapping(0, 1);

			return displaySetting;
		}

		#endregion primitives virtual method re-implementation

		#region private methods

		/// <summary>
		/// Creates a success approximation table with the specified characteristic and entropies.
		/// </summary>
		/// <param name="scaleRange">The scale range.</param>
		/// <param name="zeroFrequency">The zero frequency.</param>
		private float[] GetSuccApprxTable(int scaleRange, float zeroFrequency)
		{
			// a is 1/(scaleRange+1), for example 1/129 for a range of 128.
			var a = 1.0f / (scaleRange + 1);
			float b;
			// The table holds scaleRange+1 entries in ascending order, which is what SuccApprx's
			// search expects.
			var sl = new float[scaleRange + 1];

			// The zero-frequency value is squared first, so 2 becomes 4; the LogMagnitude branch
			// takes the square root again.
			zeroFrequency *= zeroFrequency;

			switch (this.Mode)
			{
				// LogPower uses b = scaleRange / ln(1 + a·zf²), or 13.5 when a·zf² is not
				// positive; that fallback also keeps the division away from ln 1 = 0 when the zero
				// frequency is zero.
				case SpectrumKind.LogPower:
					// log(a * zf + m/mx) = log(m/mx) + log(a * zf * mx/m + 1)
					b = (float)((a * zeroFrequency) > 0.0 ? scaleRange / Math.Log(1.0f + (a * zeroFrequency)) : 13.5);
					for (var i = 1; i <= scaleRange + 1; i++)
					{
						// Entry i−1 is scaleRange·(e^(i/b)−1) and grows exponentially with i; with
						// scaleRange 128 and a·zf² equal to e−1, b is 128, so sl[0] ≈ 1.0 and
						// sl[127] = 128·(e−1) ≈ 219.9.
						sl[i - 1] = (float)(scaleRange * (Math.Exp(i / (double)b) - 1.0));
					}
					break;

				case SpectrumKind.LogMagnitude:
					// Same spacing, but b is built from the unsquared value a·sqrt(zf²), with the
					// same 13.5 fallback.
					b = (float)((a * Math.Sqrt(zeroFrequency)) > 0.0 ? (scaleRange / Math.Log(1.0 + (a * Math.Sqrt(zeroFrequency)))) : 13.5);
					for (var i = 1; i <= scaleRange + 1; i++)
					{
						sl[i - 1] = (float)(scaleRange * (Math.Exp(i / (double)b) - 1.0));
						// Each entry is squared so the table can be compared directly with
						// re²+im², the value the callers pass in both log modes.
						sl[i - 1] *= sl[i - 1];
					}
					break;

				default:
					// Phase and any other mode get no table, and null is returned.
					return null;
			}
			return sl;
		} // GetSuccApprxTable

		/// <summary>
		/// Finds the cell with successive logarithmic approximation
		/// Performs successive appriximations in a logarithmic field.
		/// </summary>
		/// <param name="lTab">Value pointer who's value is replac by the cell value</param>
		/// <param name="n">Value to look up in table</param>
		/// <param name="range">Range of the table, starting at position zero (includes the also returned value)</param>
		/// <returns>Index of the cell in the table with the value. </returns>
		private int SuccApprx(float[] lTab, float n, int range)
		{
			// r is the current step and s the base index; the step halves as the search closes in
			// on the cell in the ascending table.
			var r = range;
			var s = 0;

			// Values below the first entry map to cell 0.
			if (n < lTab[0])
			{
				return 0;
			}

			// Values at or above the last entry map to the last cell.
			if (n >= lTab[lTab.Length - 1])
			{
				return lTab.Length - 1;
			}

			/* Successive approximation */
			while (true)
			{
				// Halve the step until the probed entry lTab[r+s] is no longer above n.
				while (n < lTab[r + s])
				{
					r >>= 1;
				}
				if (r < 2)
				{
					// Stops once the step is below 2 and returns the index just past the last
					// entry known to be ≤ n. Example with lTab [1,2,4,8,16], range 4 and n = 5: 16
					// > 5 gives r = 2, 4 ≤ 5 gives s = 2 and r = 1, 8 > 5 gives r = 0, so the
					// result is 0+2+1 = 3, the index of 8.
					return r + s + 1;
				}
				// Here lTab[r+s] ≤ n, so the base moves up to that entry and the step halves.
				s += r;
				r >>= 1;
			}
		} // SuccAppx


		/// <summary>
		/// Converts the imaginary and real part to the phase of the spectrum in degrees, scaled by a factor.
		/// </summary>
		/// <param name="im">Imaginary portion of a complex number.</param>
		/// <param name="re">Real portion of a complex number.</param>
		/// <param name="f">Scaling factor of the conversion result</param>
		/// <returns></returns>
		private int Phase(float im, float re, float f)
		{
			// 57.29578… is 180/π, which turns the Atan2 result in radians into degrees in the
			// range (−180°, 180°].
			var ff = (float)(57.29578018188476 * Math.Atan2((double)im, (double)re));
			if (ff < 0)
			{
				// Negative angles are wrapped, so the result lies in [0°, 360°).
				ff += 360;
			}
			// The value is scaled and rounded half up: with f = 255/360, 90° gives 63.75 + 0.5,
			// truncated to 64; with f = 65535/360, 180° gives 32768.
			return (int)(ff * f + 0.5f);
		} // Phase

		/// <summary>
		/// Converts the imaginary and real part to the phase of the spectrum in degrees.
		/// </summary>
		/// <param name="im">Imaginary portion of a complex number.</param>
		/// <param name="re">Real portion of a complex number.</param>
		/// <returns></returns>
		private float Phase(float im, float re)
		{
			// Unscaled degrees version used by the float outputs, with the same [0°, 360°) range.
			var ff = (float)(57.29578018188476 * Math.Atan2((double)im, (double)re));
			if (ff < 0)
			{
				ff += 360;
			}
			return ff;
		} // Phase

		/// <summary>
		/// Converts from Gray64ComplexFloat to Gray8
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="iTab"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Gray64ComplexFloatPixel* pInp, byte* pOut, int xi, int xo, float[] iTab, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// Byte output: phase is quantised at 255/360 per degree, and the log modes store the
			// SuccApprx cell index found in iTab with a range of 128.
			int i;
			int j, k;
			float re, im;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					// With conjExpandX, the xi input columns fill an xo-wide row: column 0 holds
					// the zero frequency, and each column i also feeds its mirror column xo−i.
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (byte)this.Phase((*pInp).Imaginary, (*pInp).Real, 255.0f / (180.0f * 2.0f));
						// j counts down from xo−1 as i counts up; for xi = 5 and xo = 8 the pairs
						// are (1,7), (2,6), (3,5) and (4,4).
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							// The mirror gets the conjugate, so its phase uses −im; in a shared
							// column such as (4,4), the next line overwrites it with the
							// unconjugated phase.
							pOut[j] = (byte)this.Phase(-im, re, 255.0f / (180.0f * 2.0f));
							pOut[i] = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));
						}
					}
					else
					{
						// Without expansion, each input pixel maps to the output pixel at the same
						// index.
						for (i = 0; i < xi; i++)
						{
							pOut[i] = (byte)this.Phase(pInp[i].Imaginary, pInp[i].Real, 255.0f / (180.0f * 2.0f));
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (byte)this.SuccApprx(iTab, (*pInp).Norm(), 128);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							// Conjugates have equal magnitude, so one lookup serves both columns.
							pOut[i] = pOut[j] = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = (pInp[k].Real);
							im = (pInp[k].Imaginary);
							// Both log modes pass re²+im², so power and magnitude differ only in
							// how iTab was built.
							pOut[k] = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);
						}
					}
					break;
			}
		} // Spectrum

		/// <summary>
		/// Converts from Gray64ComplexFloat to Gray16
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="iTab"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Gray64ComplexFloatPixel* pInp, ushort* pOut, int xi, int xo, float[] iTab, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// 16-bit counterpart of the byte overload: phase is scaled by 65535/360, and the table
			// is searched with a range of 32768.
			int i;
			int j, k;
			float re, im;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (ushort)this.Phase((*pInp).Imaginary, (*pInp).Real, 65535.0f / 360.0f);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							// Phase(−im, re) gives 360° − θ for an original angle θ, so 90°
							// becomes 270°, which scales to 49151.
							pOut[j] = (ushort)this.Phase(-im, re, 65535.0f / 360.0f);
							pOut[i] = (ushort)this.Phase(im, re, 65535.0f / 360.0f);
						}
					}
					else
					{
						for (i = 0; i < xi; i++)
						{
							pOut[i] = (ushort)this.Phase(pInp[i].Imaginary, pInp[i].Real, 65535.0f / 360.0f);
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (ushort)this.SuccApprx(iTab, (*pInp).Norm(), 32768);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							// The original and mirror columns share one 16-bit lookup.
							pOut[i] = pOut[j] = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = (pInp[k].Real);
							im = (pInp[k].Imaginary);
							// Without expansion, each pixel is looked up on its own at the same
							// index.
							pOut[k] = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);
						}
					}
					break;
			}
		} // Spectrum

		/// <summary>
		/// Converts from Gray64ComplexFloat to Gray32Float
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Gray64ComplexFloatPixel* pInp, float* pOut, int xi, int xo, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// Float gray output keeps values unquantised: phase in degrees in [0, 360) and re²+im²
			// for both log modes, so no table is taken.
			int i;
			int j, k;
			float re, im;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = this.Phase((*pInp).Imaginary, (*pInp).Real);
						// Same pairing as the integer overloads: with xi = 5 and xo = 8, columns
						// 1–3 feed 7–5, and column 4 is its own mirror.
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							pOut[j] = this.Phase(-im, re);
							// The original column is written after its mirror, so a shared middle
							// column keeps the unconjugated phase.
							pOut[i] = this.Phase(im, re);
						}
					}
					else
					{
						for (i = 0; i < xi; i++)
						{
							pOut[i] = this.Phase(pInp[i].Imaginary, pInp[i].Real);
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (*pInp).Norm();
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].Real;
							im = pInp[i].Imaginary;
							// Both log modes store the squared magnitude, and no logarithm is
							// applied in this overload.
							pOut[i] = pOut[j] = re * re + im * im;
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = pInp[k].Real;
							im = pInp[k].Imaginary;
							// Direct per-index squared magnitude when no expansion is requested.
							pOut[k] = re * re + im * im;
						}
					}
					break;
			}
		} // Spectrum

		/// <summary>
		/// Converts from Bgr192FloatComplex to Bgr24
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="iTab"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Bgr192ComplexFloatPixel* pInp, Bgr24Pixel* pOut, int xi, int xo, float[] iTab, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// Per-channel version of the byte overload: blue, green and red are each converted
			// separately under identical rules.
			int i;
			int j, k;
			float re, im;
			Bgr96FloatPixel l;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						(*pOut).Blue = (byte)this.Phase((*pInp).ImaginaryBlue, (*pInp).RealBlue, 255.0f / (180.0f * 2.0f));
						(*pOut).Green = (byte)this.Phase((*pInp).ImaginaryGreen, (*pInp).RealGreen, 255.0f / (180.0f * 2.0f));
						(*pOut).Red = (byte)this.Phase((*pInp).ImaginaryRed, (*pInp).RealRed, 255.0f / (180.0f * 2.0f));
						// Mirror pairing as in the gray overloads, repeated for each of the three
						// channels.
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							pOut[j].Blue = (byte)this.Phase(-im, re, 255.0f / (180.0f * 2.0f));
							pOut[i].Blue = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[j].Green = (byte)this.Phase(-im, re, 255.0f / (180.0f * 2.0f));
							pOut[i].Green = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[j].Red = (byte)this.Phase(-im, re, 255.0f / (180.0f * 2.0f));
							pOut[i].Red = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = pInp[k].RealBlue;
							im = pInp[k].ImaginaryBlue;
							pOut[k].Blue = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));

							re = pInp[k].RealGreen;
							im = pInp[k].ImaginaryGreen;
							pOut[k].Green = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));

							re = pInp[k].RealRed;
							im = pInp[k].ImaginaryRed;
							pOut[k].Red = (byte)this.Phase(im, re, 255.0f / (180.0f * 2.0f));
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						// Norm() of the complex BGR pixel is taken once as a Bgr96FloatPixel, and
						// its three channels are looked up separately.
						l = (*pInp).Norm();

						(*pOut).Blue = (byte)this.SuccApprx(iTab, l.Blue, 128);
						(*pOut).Green = (byte)this.SuccApprx(iTab, l.Green, 128);
						(*pOut).Red = (byte)this.SuccApprx(iTab, l.Red, 128);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							// One lookup per channel fills both the original and the mirror
							// column.
							pOut[i].Blue = pOut[j].Blue = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[i].Green = pOut[j].Green = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[i].Red = pOut[j].Red = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = (pInp[k].RealBlue);
							im = (pInp[k].ImaginaryBlue);
							// Without expansion, each channel's re²+im² is looked up at the same
							// index.
							pOut[k].Blue = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);

							re = (pInp[k].RealGreen);
							im = (pInp[k].ImaginaryGreen);
							pOut[k].Green = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);

							re = (pInp[k].RealRed);
							im = (pInp[k].ImaginaryRed);
							pOut[k].Red = (byte)this.SuccApprx(iTab, (re * re + im * im), 128);
						}
					}
					break;
			}
		} // Spectrum

		/// <summary>
		/// Converts from Bgr192FloatComplex to Bgr48
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="iTab"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Bgr192ComplexFloatPixel* pInp, Bgr48Pixel* pOut, int xi, int xo, float[] iTab, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// 16-bit BGR counterpart: the factor is 65535/360 and the range 32768 for every
			// channel.
			int i;
			int j, k;
			float re, im;
			Bgr96FloatPixel l;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						(*pOut).Blue = (ushort)this.Phase((*pInp).ImaginaryBlue, (*pInp).RealBlue, 65535.0f / 360.0f);
						(*pOut).Green = (ushort)this.Phase((*pInp).ImaginaryGreen, (*pInp).RealGreen, 65535.0f / 360.0f);
						(*pOut).Red = (ushort)this.Phase((*pInp).ImaginaryRed, (*pInp).RealRed, 65535.0f / 360.0f);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							pOut[j].Blue = (ushort)this.Phase(-im, re, 65535.0f / 360.0f);
							pOut[i].Blue = (ushort)this.Phase(im, re, 65535.0f / 360.0f);

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[j].Green = (ushort)this.Phase(-im, re, 65535.0f / 360.0f);
							pOut[i].Green = (ushort)this.Phase(im, re, 65535.0f / 360.0f);

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[j].Red = (ushort)this.Phase(-im, re, 65535.0f / 360.0f);
							pOut[i].Red = (ushort)this.Phase(im, re, 65535.0f / 360.0f);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = pInp[k].RealBlue;
							im = pInp[k].ImaginaryBlue;
							pOut[k].Blue = (ushort)this.Phase(im, re, 65535.0f / 360.0f);

							re = pInp[k].RealGreen;
							im = pInp[k].ImaginaryGreen;
							pOut[k].Green = (ushort)this.Phase(im, re, 65535.0f / 360.0f);

							re = pInp[k].RealRed;
							im = pInp[k].ImaginaryRed;
							pOut[k].Red = (ushort)this.Phase(im, re, 65535.0f / 360.0f);
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						// The zero-frequency pixel's Norm() supplies all three channel values for
						// column 0.
						l = (*pInp).Norm();

						(*pOut).Blue = (ushort)this.SuccApprx(iTab, l.Blue, 32768);
						(*pOut).Green = (ushort)this.SuccApprx(iTab, l.Green, 32768);
						(*pOut).Red = (ushort)this.SuccApprx(iTab, l.Red, 32768);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							pOut[i].Blue = pOut[j].Blue = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[i].Green = pOut[j].Green = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[i].Red = pOut[j].Red = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = (pInp[k].RealBlue);
							im = (pInp[k].ImaginaryBlue);
							pOut[k].Blue = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);

							re = (pInp[k].RealGreen);
							im = (pInp[k].ImaginaryGreen);
							pOut[k].Green = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);

							re = (pInp[k].RealRed);
							im = (pInp[k].ImaginaryRed);
							pOut[k].Red = (ushort)this.SuccApprx(iTab, (re * re + im * im), 32768);
						}
					}
					break;
			}
		} // Spectrum

		/// <summary>
		/// Converts from Bgr192FloatComplex to Bgr96Float
		/// </summary>
		/// <param name="pInp"></param>
		/// <param name="pOut"></param>
		/// <param name="xi"></param>
		/// <param name="xo"></param>
		/// <param name="conjExpandX"></param>
		/// <param name="spectrumKind"></param>
		private unsafe void Spectrum(Bgr192ComplexFloatPixel* pInp, Bgr96FloatPixel* pOut, int xi, int xo, bool conjExpandX, SpectrumKind spectrumKind)
		{
			// Float BGR output holds degrees per channel for phase and per-channel re²+im² for the
			// log modes; ExecuteOnData calls this overload for colour complex input.
			int i;
			int j, k;
			float re, im;

			switch (spectrumKind)
			{
				case SpectrumKind.Phase:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						(*pOut).Blue = this.Phase((*pInp).ImaginaryBlue, (*pInp).RealBlue);
						(*pOut).Green = this.Phase((*pInp).ImaginaryGreen, (*pInp).RealGreen);
						(*pOut).Red = this.Phase((*pInp).ImaginaryRed, (*pInp).RealRed);
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							pOut[j].Blue = this.Phase(-im, re);
							pOut[i].Blue = this.Phase(im, re);

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[j].Green = this.Phase(-im, re);
							pOut[i].Green = this.Phase(im, re);

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[j].Red = this.Phase(-im, re);
							pOut[i].Red = this.Phase(im, re);
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							pOut[k].Blue = this.Phase(pInp[k].ImaginaryBlue, pInp[k].RealBlue);
							pOut[k].Green = this.Phase(pInp[k].ImaginaryGreen, pInp[k].RealGreen);
							pOut[k].Red = this.Phase(pInp[k].ImaginaryRed, pInp[k].RealRed);
						}
					}
					break;

				case SpectrumKind.LogMagnitude:
				case SpectrumKind.LogPower:
					if (conjExpandX)
					{   // extend the right side nx=1 .. zero frequency
						*pOut = (*pInp).Norm();
						// After column 0 takes the whole Norm() pixel, the loop fills the column
						// pairs channel by channel.
						for (i = 1, j = xo - 1; i < xi; i++, j--)
						{
							re = pInp[i].RealBlue;
							im = pInp[i].ImaginaryBlue;
							pOut[i].Blue = pOut[j].Blue = re * re + im * im;

							re = pInp[i].RealGreen;
							im = pInp[i].ImaginaryGreen;
							pOut[i].Green = pOut[j].Green = re * re + im * im;

							re = pInp[i].RealRed;
							im = pInp[i].ImaginaryRed;
							pOut[i].Red = pOut[j].Red = re * re + im * im;
						}
					}
					else
					{
						for (k = 0; k < xi; k++)
						{
							re = pInp[k].RealBlue;
							im = pInp[k].ImaginaryBlue;
							// Per-channel squared magnitude at the same index when no expansion is
							// requested.
							pOut[k].Blue = re * re + im * im;

							re = pInp[k].RealGreen;
							im = pInp[k].ImaginaryGreen;
							pOut[k].Green = re * re + im * im;

							re = pInp[k].RealRed;
							im = pInp[k].ImaginaryRed;
							pOut[k].Red = re * re + im * im;
						}
					}
					break;
			}
		} // Spectrum

		#endregion private methods
	}
} // namespace
