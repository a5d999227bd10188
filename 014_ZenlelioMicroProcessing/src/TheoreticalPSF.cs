/*
 * Evaluates theoretical point spread function intensities per channel and derives summary figures
 * from them. GetIntensity combines a channel's detection and illumination diffraction
 * distributions according to the instrument. It relies on two helpers that are built on first use:
 * PolarConvolution integrates detection over the confocal pinhole, and MofZ integrates the
 * illumination profile against a cosine grating. GetPSFChannelInfo drives an optimizer over
 * GetIntensity to find the peak, focus shift and widths, and GetPSFExtend integrates intensity
 * outward to find where it fades. Both helpers keep per-channel caches keyed by axial position, so
 * parallel callers work on copies from Clone, and ClearCache drops the helpers so they are rebuilt
 * from the current channel parameters.
 */
namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Threading.Tasks;

	using Zenlelio.Micro;
	using Zenlelio.Micro.Processing.Numerics;
	using CyriTix.Primitives;
	using CyriTix;

	/// <summary>
	/// Class that generates theoretical point spread functions.
	/// </summary>
	public partial class TheoreticalPSF: PSFParameter
	{
		/// <summary>
		/// Reciprocal of π; CircleIntegrand multiplies an arc angle by it to get the fraction of a
		/// circle that lies inside the pinhole.
		/// </summary>
		private const double PiInv = 1 / System.Math.PI;
		/// <summary>
		/// Built on the first confocal evaluation and shared by all channels; it caches detection
		/// rows per channel and axial position, so it must be dropped when the detection
		/// distributions change.
		/// </summary>
		private TheoreticalPSF.PolarConvolution polarConvolution;
		private DiffractionTheory theory;
		/// <summary>
		/// Selects the light sheet factors in GetIntensity: 0 multiplies illumination and
		/// detection, 1 uses illumination only and 2 detection only; any other value throws there.
		/// </summary>
		private int spimPass;
		private IntegrationRule rule = IntegrationRule.GaussLegendre;
		/// <summary>
		/// Starts at the point count of a fresh DiffractionIntegral; GetPSFExtend(double)
		/// overwrites it with 100, 200 or 300.
		/// </summary>
		private int maxPoints = new DiffractionIntegral().MaxPoints;
		/// <summary>
		/// Indicates if theoreticalPSF function is normalized to 1 with respect to data limits (norm factors 1, instead 1/DataMax).
		/// </summary>
		private bool unityNormalized;
		private IFunctionExecuteSite site;
		/// <summary>
		/// Built on the first structured illumination evaluation and cached per channel and axial
		/// position, like polarConvolution.
		/// </summary>
		private TheoreticalPSF.MofZ mofZ;

		/// <summary>
		/// Constructor in the context of an ImagingDocument.
		/// </summary>
		/// <param name="imageDocument">Working ImagingDocument instance.</param>
		public TheoreticalPSF(ImageDocument imageDocument)
		{
			// The handler is attached before binding, so every channel added from here on is
			// marked modified and updated.
			this.ChannelParameters.CollectionChanged += this.ChannelParameters_CollectionChanged;
			this.SetBinding(imageDocument);
		}

		/// <summary>
		/// Copies the parameter set only; Clone uses it and then copies this class's fields. This
		/// constructor attaches no collection handler and binds no document.
		/// </summary>
		private TheoreticalPSF(PSFParameter p): base(p)
		{

		}

		/// <summary>
		/// Selects what Functional evaluates for the optimizer: raw intensity along r or z, or the
		/// squared deviation from a fixed level, whose minimum marks a width.
		/// </summary>
		private enum Search { Lateral, Axial, LateralFWHM, AxialFWHM, LateralAU };

		/// <summary>
		/// Gets or sets the IFunctionSite to execute with if needed.
		/// </summary>
		public IFunctionExecuteSite ExecuteSite
		{
			get
			{
				return this.site;
			}
			set
			{
				this.site = value;
			}
		}

		/// <summary>
		/// Gets or sets the diffraction theory used.
		/// </summary>
		public DiffractionTheory Theory
		{
			get
			{
				return this.theory;
			}
			// A changed value marks the document modified, recomputes through Update and notifies
			// listeners under the name "Source"; setting the same value does nothing.
			set
			{
				if (this.theory != value)
				{
					this.theory = value;
					this.SetModified();
					this.Update();
					this.OnPropertyChanged("Source");
				}
			}
		}

		/// <summary>
		/// Gets or sets the diffraction integration rule.
		/// </summary>
		public IntegrationRule IntegrationRule
		{
			get
			{
				return this.rule;
			}
			set
			{
				if (this.rule != value)
				{
					this.rule = value;
					this.Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of diffraction point.
		/// </summary>
		public int MaxPoints
		{
			get
			{
				return this.maxPoints;
			}
			set
			{
				if (this.maxPoints != value)
				{
					this.maxPoints = value;
					this.Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the SPIM pass mode.
		/// </summary>
		public int SpimPass
		{
			get
			{
				return this.spimPass;
			}
			// Unlike the other setters, this one calls neither Update nor SetModified;
			// GetIntensity reads the field directly, so the new pass takes effect on the next
			// evaluation.
			set
			{
				if (this.spimPass != value)
				{
					this.spimPass = value;
				}
			}
		}

		/// <summary>
		/// Gets a value whether the theoretical PSF function is normalized to 1 with respect to data limits (norm factors 1, instead 1/DataMax).
		/// </summary>
		public bool UnityNormalized
		{
			get
			{
				return this.unityNormalized;
			}
			set
			{
				// When true, GetIntensity and GetAmplitude multiply their values by the channel's
				// Info.NormFactor; otherwise the values are returned unscaled.
				this.unityNormalized = value;
			}
		}

		/// <summary>
		/// Gets the PSF information from a parameter set.
		/// </summary>
		/// <param name="par">Working parameter set.</param>
		/// <returns>The PSF information.</returns>
		public PSFChannelInfo GetPSFChannelInfo(PSFChannelParameter par)
		{
			PSFChannelInfo info = par.Info;
			double intensity = double.NaN;
			double axialShift = double.NaN;
			double axialFWHM = double.NaN;
			double lateralFWHM = double.NaN;
			double lateralAU = double.NaN;
			double axialAU = double.NaN;
			double latSampling = double.NaN;
			double axSampling = double.NaN;
			double limitAU = double.NaN;
			// Invalid channels, indices past the channel count and Confocal channels with wide
			// illumination skip every search below and get an info whose figures are all NaN.
			bool isSpim = par.Instrument == Instrument.Confocal && par.Illumination == Illumination.Wide;

			if (isSpim == false && par.IsValid && this.ChannelParameters.Count > par.ChannelIndex)
			{
				// Each search below calls Functional with the channel index and a Search value in
				// its extra arguments, plus an optional scale and focus shift.
				Optimizer optimizer = new Optimizer(this.Functional, Optimization.Hooke);

				// Wide illumination averages the objective and condenser apertures, e.g. (1.4 +
				// 0.5) * 0.5 = 0.95; otherwise the objective aperture is used alone.
				double lateralNA = par.Illumination == Illumination.Wide ? (this.NAObjective + par.NACondensor) * 0.5 : this.NAObjective;

				if (lateralNA > ImmersionRefractiveIndex) // can happen for very low Dz
				{
					return new PSFChannelInfo();
				}

				// Example: DetectionWavelength 500 and lateralNA 1.0 give axialAU = 0.305, and
				// with immersion index 1.518, limitAU = 0.002 * 1.518 * 500 / 1.0 = 1.518. axialAU
				// bounds the lateral width searches and limitAU bounds the axial ones.
				axialAU = 0.00061 * par.DetectionWavelength / lateralNA;
				limitAU = 0.002 * ImmersionRefractiveIndex * par.DetectionWavelength / (lateralNA * lateralNA);

				bool runData = false;
				// For a light sheet, the axial range is capped by the sheet's own value. runData
				// becomes true when the detection value is the smaller one, and that forces the
				// width searches below even when the cached info matches.
				if (par.Instrument == Instrument.LightSheet && !Double.IsNaN(par.NALightSheet))
				{
					double nsAxialAU = 0.00061 * par.IlluminationWavelength / par.NALightSheet;
					limitAU = Math.Min(limitAU, nsAxialAU);
					runData = (limitAU != (nsAxialAU));
				}

				// An axially symmetric PSF peaks at z = 0, so no search is needed. Otherwise the
				// global maximum is sought along z over ±15 limitAU, e.g. ±22.77 for limitAU
				// 1.518, where res[0] is the position and res[1] the value; NaN falls back to
				// shift 0 and intensity 1.
				if (par.IsAxialSymmetric)
				{
					axialShift = 0;
					intensity = this.GetIntensity(0, 0, par.ChannelIndex);
				}
				else
				{
					double[] res = optimizer.FindGlobalMaximum(-limitAU * 15, limitAU * 15, par.ChannelIndex, Search.Axial);
					axialShift = double.IsNaN(res[0]) ? 0 : res[0];
					intensity = double.IsNaN(res[1]) ? 1 : res[1];
				}

				// The stored info is returned unchanged, skipping the width searches, when the new
				// ranges, shift and peak, and the samplings derived from the stored widths, all
				// equal the stored values.
				if (info != null)
				{
					axSampling = info.TransverseRayleigh / this.TransverseScale;
					latSampling = info.AxialFWHM / this.AxialScale;
					if (info != null && axialAU == info.TransverseAU && limitAU == info.AxialAU && axialShift == info.FocusShift && intensity == info.PeakIntensity && runData == false && axSampling == info.TransverseSampling && latSampling == info.AxialSampling)
					{
						return info;
					}
				}

				// Scales intensities by the peak so the width searches look for fixed fractions of
				// it; a peak of zero or below leaves values unscaled.
				double normFac = intensity > 0 ? 1 / intensity : 1;
				// LateralFWHM minimizes (I/peak - 0.5)² over radii in [0, axialAU] at the focus
				// shift, which finds where intensity has fallen to half; doubling that radius
				// gives the full width. LateralAU does the same for the level 0.3675.
				lateralFWHM = 2 * optimizer.FindLocalMinimum(0, axialAU, par.ChannelIndex, Search.LateralFWHM, normFac, axialShift)[0];
				lateralAU = 2 * optimizer.FindLocalMinimum(0, axialAU, par.ChannelIndex, Search.LateralAU, normFac, axialShift)[0];

				// The half-maximum crossings above and below the focus shift are searched
				// separately, each within one limitAU. Their distance is the axial width, clamped
				// at zero, and it stays NaN if either search fails.
				double axMax = optimizer.FindLocalMinimum(axialShift, axialShift + limitAU, par.ChannelIndex, Search.AxialFWHM, normFac)[0];
				double axMin = optimizer.FindLocalMinimum(axialShift - limitAU, axialShift, par.ChannelIndex, Search.AxialFWHM, normFac)[0];
				if (!(double.IsNaN(axMax) || double.IsNaN(axMin)))
				{
					axialFWHM = Math.Max(0, axMax - axMin);
				}

				// Samplings are the widths divided by the scales, e.g. lateralAU 0.6 over
				// TransverseScale 0.1 gives 6.
				axSampling = lateralAU / this.TransverseScale;
				latSampling = axialFWHM / this.AxialScale;
			}

			// Channels skipped above reach this line with all figures NaN, including the norm
			// factor 1 / NaN.
			PSFChannelInfo infoNew = new PSFChannelInfo(intensity, axialShift, axialFWHM, lateralFWHM, lateralAU, latSampling, axSampling, axialAU, limitAU, 1 / intensity);

			// When the new figures print the same as the stored ones, the extents found earlier
			// still apply and are carried over.
			if (info != null && info.ToString() == infoNew.ToString())
			{
				infoNew.SetExtend(info.TransverseExtend, info.AxialExtend, info.ExtendThreshold);
			}

			return infoNew;
		}

		/// <summary>
		/// Callback for the optimizer. list[0] is the channel index, list[1] the Search mode,
		/// list[2] the scale (default 1) and list[3] the focus shift (default 0); an unknown mode
		/// yields NaN.
		/// </summary>
		private double Functional(double x, params object[] list)
		{
			int channelIndex = list.Length > 0 ? (int)list[0] : 0;
			double scale = list.Length > 2 ? (double)list[2] : 1;
			double focusShift = list.Length > 3 ? (double)list[3] : 0;
			double res = double.NaN;

			switch ((Search)list[1])
			{
				case Search.Lateral:
					res = this.GetIntensity(x, 0, channelIndex);
					break;
				case Search.Axial:
					res = this.GetIntensity(0, x, channelIndex);
					break;
				// Squaring turns the crossing of the 0.5 level into a minimum, e.g. a scaled
				// intensity of 0.6 gives 0.01 and 0.5 gives 0, so FindLocalMinimum can locate it.
				case Search.LateralFWHM:
					res = this.GetIntensity(x, focusShift, channelIndex) * scale - 0.5;
					res *= res;
					break;
				case Search.LateralAU:
					res = this.GetIntensity(x, focusShift, channelIndex) * scale - 0.3675;
					res *= res;
					break;
				case Search.AxialFWHM:
					res = this.GetIntensity(0, x, channelIndex) * scale - 0.5;
					res *= res;
					break;
				default:
					break;
			}

			return res;
		}

		/// <summary>
		/// Sets and gets the extend of the PSF using a given threshold.
		/// </summary>
		/// <param name="threshold">Intensity threshold used for extend determination.</param>
		/// <returns>PSF extend.</returns>
		public double[] GetPSFExtend(double threshold)
		{
			// Computes every channel's extent on parallel copies through ExtendWorker. Returns the
			// largest lateral and largest axial extent among channels whose results are finite; if
			// there are none, both stay 0.
			int count = this.ChannelParameters.Count;
			double[][] extend = new double[count][];
			double[] ex = new double[2];
			new Threader(count, this.ExtendWorker, threshold, extend).Run();
			// Resets the point count, then raises it per channel. It becomes 300 when the axial
			// extent exceeds 25 AxialAU (e.g. 10 > 25 * 0.305 = 7.6), 200 for a scalar theory on a
			// channel that is not axially symmetric, and 100 otherwise; Update then applies the
			// largest value.
			this.maxPoints = 100;
			for (int i = 0; i < count; i++)
			{
				if (!double.IsInfinity(extend[i][0]) && !double.IsInfinity(extend[i][1]) && !double.IsNaN(extend[i][0]) && !double.IsNaN(extend[i][1]))
				{
					ex[0] = Math.Max(ex[0], extend[i][0]);
					ex[1] = Math.Max(ex[1], extend[i][1]);
					var channelParameter = this.ChannelParameters[i];
					var co = 100;
					if (25.0 * channelParameter.Info.AxialAU < channelParameter.Info.AxialExtend)
					{
						co = 300;
					}
					else if (this.Theory == DiffractionTheory.Scalar && !channelParameter.IsAxialSymmetric)
					{
						co = 200;
					}
					this.maxPoints = Math.Max(this.maxPoints, co);
				}
			}
			this.Update();

			return ex;
		}

		/// <summary>
		/// Gets the extend in lateral and axial direction (in µm).
		/// </summary>
		/// <param name="threshold">Threshold used to determine the extend.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <returns>Extend in µm.</returns>
		public double[] GetPSFExtend(double threshold, int channelIndex)
		{
			// A missing channel yields NaN for both extents.
			PSFChannelParameter par = this.GetPSFChannelParameter(channelIndex);
			if (par == null)
			{
				return new double[] { double.NaN, double.NaN };
			}
			PSFChannelInfo info = par.Info;

			// Stored extents are reused only when they were found for the same threshold, both are
			// numbers, and the figures recomputed by GetPSFChannelInfo print the same as the
			// stored ones.
			bool runData = info.ExtendThreshold != threshold;

			if (runData == false && !double.IsNaN(info.TransverseExtend) && !double.IsNaN(info.AxialExtend) && info.ToString() == this.GetPSFChannelInfo(par).ToString())
			{
				return new[] { info.TransverseExtend, info.AxialExtend };
			}

			ExecutionSiteHelper helper = new ExecutionSiteHelper(this.site, "Determining extend...");
			// The outer integrator passes its nodes and weights to ExtendIntegrandOuter, which
			// returns an extent rather than an integral. The Gauss rule is forced here and on this
			// instance, and the old rule is restored before returning.
			Integrator extendIntegrator = new Integrator();
			extendIntegrator.IntegrandArrayWeight = this.ExtendIntegrandOuter;
			extendIntegrator.Rule = IntegrationRule.GaussLegendre;
			var oldRule = this.IntegrationRule;
			this.IntegrationRule = IntegrationRule.GaussLegendre;
			extendIntegrator.MaxPoints = 200;
			DiffractionParameters param = par.DetectionDistribution.Parameters;
			// The scan ranges are 50 lateral and 50 axial resolution units, e.g. W 0.5, NAp 1.0
			// and index 1.518 give mll 0.305, lims1 15.25, mlu 1.518 and lims2 75.9.
			double mll = 0.61 * param.W / param.NAp;
			double mlu = 2 * this.ImmersionRefractiveIndex * param.W / (param.NAp * param.NAp);
			double lims1 = mll * 50;
			double lims2 = mlu * 50;
			double[] returns = new double[] { double.NaN, double.NaN };

			// Passed down as the last argument; ExtendIntegrandOuter uses it as the inner
			// RunParallel flag, and ExtendIntegrandArray uses it as its clone flag.
			bool isSpim = par.Instrument == Instrument.WideField;
			// A PSF that is not axially symmetric is scanned toward both negative and positive z;
			// the negative axial result is negated so the larger magnitude wins. The
			// distributions' point counts are lowered to 200 for the scan and then set back to
			// maxPoints.
			if (param.IsAxialSymmetric == false)
			{

				helper.Maximum = extendIntegrator.MaxPoints * 4;

				par.DetectionDistribution.MaxPoints = 200;
				if (par.IlluminationDistribution != null)
				{
					par.IlluminationDistribution.MaxPoints = 200;
				}
				// The arguments after the bounds reach ExtendIntegrandOuter as its list: inner
				// limit, stop threshold, a flag that is false when the outer nodes run along r and
				// true when they run along z, channel, progress helper and isSpim. The lateral
				// threshold is divided by 1.5 and the axial one multiplied by it.
				returns[0] = Math.Max(extendIntegrator.Integrate(0, lims1, -lims2, threshold / 1.5, false, channelIndex, helper, isSpim).Re, extendIntegrator.Integrate(0, lims1, lims2, threshold / 1.5, false, channelIndex, helper, isSpim).Re);
				returns[1] = Math.Max(-extendIntegrator.Integrate(0, -lims2, lims1, threshold * 1.5, true, channelIndex, helper, isSpim).Re, extendIntegrator.Integrate(0, lims2, lims1, threshold * 1.5, true, channelIndex, helper, isSpim).Re);
				par.DetectionDistribution.MaxPoints = this.maxPoints;
				if (par.IlluminationDistribution != null)
				{
					par.IlluminationDistribution.MaxPoints = this.maxPoints;
				}
			}
			else
			{
				helper.Maximum = extendIntegrator.MaxPoints * 2;
				returns[0] = extendIntegrator.Integrate(0, lims1, lims2, threshold / 1.5, false, channelIndex, helper, isSpim).Re;
				returns[1] = extendIntegrator.Integrate(0, lims2, lims1, threshold * 1.5, true, channelIndex, helper, isSpim).Re;
			}

			// The scan fills the helper caches with rows for many axial positions, so they are
			// emptied before the extents are stored.
			if (this.polarConvolution != null)
			{
				this.polarConvolution.ClearCache();
			}
			if (this.mofZ != null)
			{
				this.mofZ.ClearCache();
			}
			info.SetExtend(returns[0], returns[1], threshold);
			this.IntegrationRule = oldRule;
			return returns;
		}

		/// <summary>
		/// Walks the outer nodes in order, integrates intensity along the other axis at each node
		/// and divides the weighted result by the gap to the previous node. Returns the first node
		/// whose value falls below the threshold times the largest value so far, e.g. below 0.04
		/// for threshold 0.01 and a peak of 4. Cancellation also returns the current node, and the
		/// last node is returned if the value never falls.
		/// </summary>
		private Number ExtendIntegrandOuter(double[] x, double[] w, params object[] list)
		{
			Integrator extendIntegratorO = new Integrator() { Rule = IntegrationRule.GaussLegendre, RunParallel = (bool)list[5], IntegrandArray = this.ExtendIntegrandArray };
			ExecutionSiteHelper helper = (ExecutionSiteHelper)list[4];
			double max = 0;
			double lim = (double)list[0];
			double thres = (double)list[1];

			// Starts at 1 because each node needs its predecessor to measure the gap.
			for (int i = 1; i < x.Length; i++)
			{
				double ret = w[i] * extendIntegratorO.Integrate(0, lim, x[i], list[2], list[3], list[5]).Re;
				double inc = Math.Abs(ret / (x[i] - x[i - 1]));
				if (max < inc)
				{
					max = inc;
				}

				if (inc < thres * max)
				{
					return x[i];
				}

				if (helper.SetProgress_CheckCancel())
				{
					return x[i];
				}
			}

			return x[x.Length - 1];
		}

		/// <summary>
		/// Integrand along the inner axis: list[0] is the fixed outer coordinate, list[1] true puts
		/// the nodes on r and false puts them on z, list[2] is the channel, and list[3] true
		/// evaluates on a new clone.
		/// </summary>
		private Number[] ExtendIntegrandArray(double[] x, params object[] list)
		{
			Number[] y = new Number[x.Length];
			bool runData = (bool)list[3];
			TheoreticalPSF psf = runData ? this.Clone() : this;

			for (int i = 0; i < x.Length; i++)
			{
				if ((bool)list[1])
				{
					y[i] = psf.GetIntensity(x[i], (double)list[0], (int)list[2]);
				}
				else
				{
					y[i] = psf.GetIntensity((double)list[0], x[i], (int)list[2]);
				}
			}
			return y;
		}

		/// <summary>
		/// Gets the theoretical PSF from a parameter set and radial and axial coordinates.
		/// </summary>
		/// <param name="r">Radial image coordinate.</param>
		/// <param name="z">Axial image coordinate.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <returns>The PSF intensity.</returns>
		public double GetIntensity(double r, double z, int channelIndex)
		{
			double v = 0;
			double fac = 1;

			// Indexes ChannelParameters directly, so channelIndex must be in range; invalid
			// channels give 0.
			PSFChannelParameter par = this.ChannelParameters[channelIndex];
			if (!par.IsValid)
			{
				return 0;
			}

			if (par.Info != null)
			{
				fac = par.Info.NormFactor;
			}

			switch (par.Instrument)
			{
				// The illumination distribution is evaluated with its arguments swapped relative
				// to the detection distribution.
				case Instrument.LightSheet:
					switch (spimPass)
					{
						case 0:	// both
							v = par.IlluminationDistribution.GetIntensity(z, r) * par.DetectionDistribution.GetIntensity(r, z);
							break;
						case 1:	// illumination
							v = par.IlluminationDistribution.GetIntensity(z, r);
							break;
						case 2:	// detection
							v = par.DetectionDistribution.GetIntensity(r, z); ;
							break;
						default:
							throw new NotImplementedException();
					}
					break;

				case Instrument.WideField:
					v = par.DetectionDistribution.GetIntensity(r, z);
					break;

				// Pinhole-integrated detection from PolarConvolution times the illumination
				// intensity.
				case Instrument.Confocal:
					v = this.GetConfocalDetection(r, z, channelIndex) * par.IlluminationDistribution.GetIntensity(r, z);
					break;

				// Wide field detection weighted by the grating factor from MofZ, which depends on
				// z only.
				case Instrument.ApotomeMor:
					v = par.DetectionDistribution.GetIntensity(r, z) * this.GetMofZ(z, channelIndex);
					break;

				default:
					throw new NotImplementedException("Instrument not yet implemented.");
			}

			return this.unityNormalized ? v * fac : v;
		}

		/// <summary>
		/// Gets the theoretical PSF amplitude vector from given radial and axial coordinates.
		/// </summary>
		/// <param name="r">Radial image coordinate.</param>
		/// <param name="z">Axial image coordinate.</param>
		/// <param name="polAngle">Polarization angle.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <returns>The PSF amplitude vector.</returns>
		public Number GetAmplitude(double r, double z, double polAngle, int channelIndex)
		{
			// Only wide field amplitudes are supported and other instruments throw; invalid
			// channels give zero.
			PSFChannelParameter par = this.ChannelParameters[channelIndex];

			if (!par.IsValid)
			{
				return new Number(0, 0);
			}
			double fac = par.Info != null ? par.Info.NormFactor : 1;

			Number v = new Number(0, 0);
			Instrument inst = par.Instrument;
			if (inst == Instrument.WideField)
			{
				v = par.DetectionDistribution.GetAmplitude(r, z, polAngle);
			}
			else
			{
				throw new NotImplementedException("not yet implemented");
			}

			return this.unityNormalized ? v * fac : v;
		}

		/// <summary>
		/// Gets azimuthally symmetric theoretical intensity values from given radial ccordinates as an array.
		/// </summary>
		/// <param name="r">Radial coordinates.</param>
		/// <param name="z">Axial image coordinate.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <returns>The PSF intensity value.</returns>
		public unsafe double[] GetIntensityArray(double[] r, double z, int channelIndex)
		{
			int len = r.Length;
			double[] y = new double[len];
			fixed (double* x = r, _y = y)
			{
				for (int i = 0; i < len; i++)
				{
					_y[i] = this.GetIntensity(x[i], z, channelIndex);
				}
			}
			return y;
		}

		/// <summary>
		/// Gets a two dimensional representation of theoretical PSF intensity values.
		/// </summary>
		/// <param name="rCoords">Radial coordinates.</param>
		/// <param name="zCoords">Axial coordinates.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <param name="useThreading">Indicate wheter to run in parallel processes or not.</param>
		/// <returns></returns>
		public double[][] GetIntensityArray(double[] rCoords, double[] zCoords, int channelIndex, bool useThreading)
		{
			// One row per axial coordinate, and each row covers all radial coordinates:
			// table[z][i] is the intensity at rCoords[i] and zCoords[z].
			int len = zCoords.Length;
			double[][] table = new double[len][];

			if (useThreading)
			{
				// Threader runs ArrayWorker once per row index; each worker evaluates on its own
				// clone, so the rows fill the clones' caches instead of this instance's.
				var helper = new Threader(len, this.ArrayWorker, rCoords, zCoords, channelIndex, table);
				helper.Run();
			}
			else
			{
				for (int z = 0; z < len; z++)
				{
					table[z] = this.GetIntensityArray(rCoords, zCoords[z], channelIndex);
				}
			}
			return table;
		}

		/// <summary>
		/// Gets a two dimensional representation of theoretical PSF intensity values.
		/// </summary>
		/// <param name="rCoords">Radial coordinates.</param>
		/// <param name="zCoords">Axial coordinates.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <param name="useThreading">Indicate wheter to run in parallel processes or not.</param>
		/// <returns></returns>
		public Image2d GetIntensityImage2d(double[] rCoords, double[] zCoords, int channelIndex, bool useThreading)
		{
			// Allocates an empty image and fills it through the overload that takes a target
			// image.
			Image2d img = new Image2d();
			this.GetIntensityImage2d(img, rCoords, zCoords, channelIndex, useThreading);
			return img;
		}

		/// <summary>
		/// Gets a two dimensional representation of theoretical PSF intensity values.
		/// </summary>
		/// <param name="rCoords">Radial coordinates.</param>
		/// <param name="zCoords">Axial coordinates.</param>
		/// <param name="channelIndex">Index of the channel.</param>
		/// <param name="useThreading">Indicate wheter to run in parallel processes or not.</param>
		/// <returns></returns>
		public Image2d GetIntensityHankelImage2d(double[] rCoords, double[] zCoords, int channelIndex, bool useThreading)
		{
			// Same pattern as above, using the Hankel overload.
			Image2d img = new Image2d();
			this.GetIntensityHankelImage2d(img, rCoords, zCoords, channelIndex, useThreading);
			return img;
		}

		/// <summary>
		/// Clones the current theoretical PSF.
		/// </summary>
		/// <returns>The cloned theoretical PSF.</returns>
		public TheoreticalPSF Clone()
		{
			// The helpers are copied together with their distributions; the MofZ copy keeps its
			// cached values, while the PolarConvolution copy starts empty.
			TheoreticalPSF psf = new TheoreticalPSF(this);
			if (this.polarConvolution != null)
			{
				psf.polarConvolution = this.polarConvolution.Clone();
			}
			if (this.mofZ != null)
			{
				psf.mofZ = this.mofZ.Clone();
			}
			psf.unityNormalized = this.unityNormalized;
			psf.maxPoints = this.maxPoints;
			psf.rule = this.rule;
			psf.site = this.site;
			psf.theory = this.theory;
			psf.spimPass = this.spimPass;
			return psf;
		}

		/// <summary>
		/// Clears the cache, which the object is needed for optimized calculations.
		/// </summary>
		public void ClearCache()
		{
			// Each helper captures the channels' distributions when it is built, so dropping them
			// makes the next confocal or grating evaluation rebuild them from the current
			// parameters.
			this.polarConvolution = null;
			this.mofZ = null;
		}

		/// <summary>
		/// Only additions are handled: the channel at NewStartingIndex is updated and the document
		/// is marked modified; removal, replacement and reset are ignored.
		/// </summary>
		private void ChannelParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					this.SetModified();
					this.ChannelParameters[e.NewStartingIndex].Update();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// list holds rCoords, zCoords, the channel index and the shared table; id is the row
		/// index, and each worker writes only its own row.
		/// </summary>
		private void ArrayWorker(int id, params object[] list)
		{
			var rCoords = (double[])list[0];
			var zCoords = (double[])list[1];
			var table = (double[][])list[3];
			var index = (int)list[2];
			table[id] = this.Clone().GetIntensityArray(rCoords, zCoords[id], index);
		}

		/// <summary>
		/// list[0] is the threshold and list[1] the shared result array; id also serves as the
		/// channel index.
		/// </summary>
		private void ExtendWorker(int id, params object[] list)
		{
			var extend = (double[][])list[1];
			extend[id] = this.Clone().GetPSFExtend((double)list[0], id);
		}

		private double GetMofZ(double z, int channel)
		{
			if (this.mofZ == null)
			{
				this.mofZ = new TheoreticalPSF.MofZ(this.ChannelParameters);
			}
			this.mofZ.Site = this.site;
			// Grating angular frequency, e.g. GratingPeriod 10 and TransverseScale 0.1 give 2π / 1
			// ≈ 6.283; it is refreshed on every call together with the site.
			mofZ.GratingFrequency = 2 * Math.PI / (this.GratingPeriod * this.TransverseScale);
			return mofZ.GetValue(z, channel);
		}

		private double GetConfocalDetection(double r, double z, int channel)
		{
			if (this.polarConvolution == null)
			{
				this.polarConvolution = new TheoreticalPSF.PolarConvolution(this.ChannelParameters);
			}
			// Set on every call because one helper serves all channels, and each channel has its
			// own pinhole size.
			this.polarConvolution.PinholeSizeAU = this.ChannelParameters[channel].PinholeSize;
			return polarConvolution.GetValue(r, z, channel);
		}

		/// <summary>
		/// Implements MofZ calculation with cached avarage calculation passes.
		/// </summary>
		internal class MofZ : Integrator
		{
			private delegate T CacheDelegate<T>(params object[] list);

			/// <summary>
			/// Created on first use by OuterIntegrand; each parallel stratum integrates with its
			/// own clone of it.
			/// </summary>
			private Integrator inner;
			private const double Oversampling = 2.0;
			private DiffractionIntegral[] illuminationDistributions;
			/// <summary>
			/// Per-channel lists of cached axial positions; the position's index also indexes
			/// mOfzArray and cacheData2d for that channel.
			/// </summary>
			private List<double>[] zArray;
			private List<double>[] mOfzArray;
			/// <summary>
			/// Sampled radial illumination profiles, one per entry of zArray, with samples latScale
			/// apart.
			/// </summary>
			private List<double[]>[] cacheData2d;
			private double omega;
			private const double LateralRange = 20;
			/// <summary>
			/// Serializes writes from the parallel strata into the result arrays.
			/// </summary>
			private object lockObj = new object();

			public MofZ(DiffractionIntegral[] illuminationDistributions)
			{
				int count = illuminationDistributions.Length;
				this.illuminationDistributions = illuminationDistributions;
				this.zArray = new List<double>[count];
				this.mOfzArray = new List<double>[count];
				this.cacheData2d = new List<double[]>[count];
			}

			public MofZ(PSFChannelParameterCollection channelParameters)
			{
				int count = channelParameters.Count;
				this.illuminationDistributions = new DiffractionIntegral[count];
				for (int i = 0; i < count; i++)
				{
					this.illuminationDistributions[i] = channelParameters[i].IlluminationDistribution;
				}
				this.zArray = new List<double>[count];
				this.mOfzArray = new List<double>[count];
				this.cacheData2d = new List<double[]>[count];
			}

			public double GratingFrequency
			{
				get { return this.omega; }
				set { this.omega = value; }
			}

			public IFunctionExecuteSite Site { get; set; }

			public void ClearCache()
			{
				for (int i = 0; i < this.cacheData2d.Length; i++)
				{
					this.cacheData2d[i] = null;
					this.mOfzArray[i] = null;
					this.zArray[i] = null;
				}
			}

			/// <summary>
			/// Example: W 0.5 and NAp 1.0 give mll 0.305, a sampling step latScale of 0.07625 and
			/// an integration end intEnd of 6.1; the value for this z comes from the cache or from
			/// GetMofZ.
			/// </summary>
			public double GetValue(double zCoordinate, int channelIndex)
			{
				DiffractionParameters param = this.illuminationDistributions[channelIndex].Parameters;
				double mll = 0.61 * param.W / param.NAp;
				double latScale = mll / 4;
				double intEnd = LateralRange * mll;

				// GetMofZ runs inside this lookup, and its OuterIntegrand appends z to the same
				// zArray list when it caches the profile. The outer lookup then finds zArray
				// already long enough and appends only its value, which keeps the three lists
				// aligned.
				return GetCacheValue<double>(
					ref this.mOfzArray[channelIndex],
					ref this.zArray[channelIndex],
					zCoordinate,
					this.GetMofZ, intEnd, zCoordinate, latScale, channelIndex);
			}

			/// <summary>
			/// Deep-copies the distributions and all cached lists, so the clone computes and caches
			/// on its own; channels without a distribution stay null.
			/// </summary>
			public TheoreticalPSF.MofZ Clone()
			{
				int count = this.illuminationDistributions.Length;
				DiffractionIntegral[] diffs = new DiffractionIntegral[count];
				int i;
				for (i = 0; i < count; i++)
				{
					if (this.illuminationDistributions[i] != null)
					{
						diffs[i] = this.illuminationDistributions[i].Clone();
					}
				}

				// clone the MofZ with cached data
				TheoreticalPSF.MofZ mofz = new TheoreticalPSF.MofZ(diffs);
				mofz.omega = this.omega;
				mofz.Site = this.Site;
				for (i = 0; i < count; i++)
				{
					if (this.zArray != null && this.zArray[i] != null)
					{
						mofz.zArray[i] = new List<double>();
						foreach (double d in this.zArray[i])
						{
							double e = d;
							mofz.zArray[i].Add(e);
						}
					}
					if (this.mOfzArray != null && this.mOfzArray[i] != null)
					{
						mofz.mOfzArray[i] = new List<double>();
						foreach (double d in this.mOfzArray[i])
						{
							double e = d;
							mofz.mOfzArray[i].Add(e);
						}
					}
					if (this.cacheData2d != null && this.cacheData2d[i] != null)
					{
						mofz.cacheData2d[i] = new List<double[]>();
						foreach (double[] d in this.cacheData2d[i])
						{
							double[] arr = new double[d.Length];
							Array.Copy(d, arr, d.Length);
							mofz.cacheData2d[i].Add(arr);
						}
					}
				}

				return mofz;
			}

			/// <summary>
			/// Looks up value in coArray through IpMath.Compare with tolerance argument 1e-5; a hit
			/// returns the entry of array at the same index. A miss, or an exception during the
			/// lookup, computes function(list), stores it at index coArray.Count by appending or
			/// overwriting, and appends the key unless the function already did. Both lists are
			/// created if null.
			/// </summary>
			private static T GetCacheValue<T>(ref List<T> array, ref List<double> coArray, double value, CacheDelegate<T> function, params object[] list)
			{
				// If the value is not in the cache, this method calculates it using the given function and arguments.
				// If the double value is already in the cache, the cached value is used.
				int index = -1;
				if (coArray != null)
				{
					try
					{
						double[] temp = coArray.ToArray();
						index = Array.FindIndex(temp, n => IpMath.Compare(n, value, 1e-5));
					}
					catch
					{
						index = -2;
					}
				}

				if (index < 0)
				{
					if (coArray == null) coArray = new List<double>();
					if (array == null) array = new List<T>();
					index = coArray.Count;
					if (array.Count <= index)
					{
						array.Add(function(list));
					}
					else
					{
						array[index] = function(list);
					}
					if (coArray.Count <= index)
					{
						coArray.Add(value);
					}
				}

				return array[index];
			}

			/// <summary>
			/// Line integrand: list[0] is the sampled profile, list[1] the squared outer coordinate
			/// x², and list[2] the sample spacing. Each node y maps to radius sqrt(x² + y²), and
			/// the profile is interpolated linearly there; e.g. radius 0.2 with spacing 0.07625
			/// gives index 2.623, so 0.377 * arr[2] + 0.623 * arr[3].
			/// </summary>
			private unsafe Number[] InnerIntegrand(double[] y, params object[] list)
			{
				int len = y.Length;
				double[] arr = (double[])list[0];
				double abc = (double)list[1];
				double latScale = (double)list[2];
				Number[] x = new Number[len];
				fixed (void* _arr = arr)
				fixed (void* _x = x)
				{
					for (int i = 0; i < len; i++)
					{
						double val = y[i];
						double ind = Math.Sqrt(abc + val * val) / latScale;
						int floor = (int)ind;
						double mod = ind - floor;
						double imod = 1 - mod;
						((Number*)_x)[i].Re = ((double*)_arr)[floor] * imod + ((double*)_arr)[floor + 1] * mod;
					}
				}
				return x;
			}

			/// <summary>
			/// For each outer node x, returns cos(ωx) times twice the line integral over y from 0
			/// to intEnd of the profile at distance x; the factor 2 covers negative y, because the
			/// radius depends on y only through y².
			/// </summary>
			private unsafe Number[] OuterIntegrand(double[] x, params object[] list)
			{
				double z = (double)list[0];
				double latScale = (double)list[1];
				double intEnd = (double)list[2];
				int dIndex = (int)list[3];

				// The profile is sampled out to √2 times the last node, the radius reached when
				// both coordinates are near their largest node, and it is cached per z.
				double[] arr = GetCacheValue<double[]>(ref this.cacheData2d[dIndex], ref this.zArray[dIndex], z, this.CacheIlluminationPsf, x[x.Length - 1], z, latScale, dIndex);
				if (this.inner == null)
				{
					this.inner = new Integrator();
					this.inner.IntegrandArray = this.InnerIntegrand;
					this.inner.Rule = IntegrationRule.GaussLegendre;
					this.inner.RunParallel = true;
				}

				IFunctionExecuteSite site = Site;
				double omega = this.omega;

				int length = x.Length;
				Number[] resArr = new Number[length];
				// Nodes are split into one stratum per processor, and the last stratum takes the
				// remainder; e.g. 20 nodes on 8 processors give 2 nodes to each of the first seven
				// and 6 to the last. With fewer nodes than processors, the last stratum takes them
				// all.
				int stratumSize = length / Environment.ProcessorCount;
				Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
				{
					int end = i * stratumSize;
					int strend = (i == Environment.ProcessorCount - 1) ? length : end + stratumSize;

					if (site != null)
					{
						if (site.CancellationPending)
						{
							loopState.Break();
						}
					}

					Integrator ti = this.inner.Clone();
					fixed (void* _x = x)
					fixed (void* _res = resArr)
					{
						for (int j = end; j < strend && !loopState.IsStopped; j++)
						{
							double val = ((double*)_x)[j];
							double s = Math.Cos(omega * val) * 2.0 * ti.Integrate(0, intEnd, arr, (val * val), latScale).Re;
							lock (lockObj)
							{
								((Number*)_res)[j] = s;
							}
						}
					}
				});
				return resArr;
			}

			/// <summary>
			/// list holds intEnd, z, latScale and the channel. The channel's illumination rule is
			/// switched to Gauss for the integration and restored afterward.
			/// </summary>
			private double GetMofZ(params object[] list)
			{
				// this method integrates over the illumination distribution, choosing the OuterIntegrand method.
				double intEnd = (double)list[0];
				double zCoordinate = (double)list[1];
				double latScale = (double)list[2];
				int dIndex = (int)list[3];
				this.IntegrandArray = this.OuterIntegrand;
				this.Rule = IntegrationRule.GaussLegendre;
				var oldRule = this.illuminationDistributions[dIndex].Rule;
				this.illuminationDistributions[dIndex].Rule = IntegrationRule.GaussLegendre;
				// The arguments after the bounds become OuterIntegrand's list in the order z,
				// latScale, intEnd, channel.
				double y = this.Integrate(0, intEnd, zCoordinate, latScale, intEnd, dIndex).Re;
				this.illuminationDistributions[dIndex].Rule = oldRule;
				return y;
			}

			/// <summary>
			/// Samples the illumination intensity at one z at radii j * latScale for j = 0 .. sizeR
			/// - 1; e.g. r 6.0 and spacing 0.07625 give ceil(111.3 + 1) = 113 samples. The work is
			/// split into strata as in OuterIntegrand, each stratum on its own clone of the
			/// distribution.
			/// </summary>
			private double[] CacheIlluminationPsf(params object[] list)
			{
				double r = (double)list[0];
				double zCoordinate = (double)list[1];
				double latScale = (double)list[2];
				int channelIndex = (int)list[3];

				int sizeR = (int)(Math.Ceiling(Math.Sqrt(2) * r / latScale + 1));
				double[] res = new double[sizeR];

				IFunctionExecuteSite site = this.Site;
				int stratumSize = sizeR / Environment.ProcessorCount;
				Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
				{
					int end = i * stratumSize;
					int strend = (i == Environment.ProcessorCount - 1) ? sizeR : end + stratumSize;
					if (site != null)
					{
						if (site.CancellationPending)
						{
							loopState.Break();
						}
					}

					var diff = this.illuminationDistributions[channelIndex].Clone();

					for (int j = end; j < strend; j++)
					{
						double s = diff.GetIntensity(j * latScale, zCoordinate);
						lock (lockObj)
						{
							res[j] = s;
						}
					}
				});

				return res;
			}
		}

		/// <summary>
		/// Implements PolarConvolution with cached intensity calculation passes.
		/// </summary>
		internal class PolarConvolution : Integrator
		{
			private double pinholeSizeAU;
			private DiffractionIntegral[] detectionDistributions;
			/// <summary>
			/// cacheData2d[channel][k] holds detection intensities at the integration nodes for the
			/// axial position zArray[channel][k]; both arrays grow by one entry for each new z.
			/// </summary>
			private double[][][] cacheData2d;
			private double[][] zArray;

			public PolarConvolution(DiffractionIntegral[] detectionDistributions)
			{
				this.detectionDistributions = detectionDistributions;
				this.zArray = new double[detectionDistributions.Length][];
				this.cacheData2d = new double[detectionDistributions.Length][][];
			}

			public PolarConvolution(PSFChannelParameterCollection channelParameters)
			{
				int count = channelParameters.Count;
				this.detectionDistributions = new DiffractionIntegral[count];

				for (int i = 0; i < count; i++)
				{
					this.detectionDistributions[i] = channelParameters[i].DetectionDistribution;
				}

				this.zArray = new double[count][];
				this.cacheData2d = new double[count][][];
			}

			/// <summary>
			/// Pinhole radius in multiples of the lateral resolution unit mll; GetConfocalDetection
			/// sets it before each evaluation.
			/// </summary>
			public double PinholeSizeAU
			{
				get
				{
					return this.pinholeSizeAU;
				}
				set
				{
					this.pinholeSizeAU = value;
				}
			}

			public void ClearCache()
			{
				for (int i = 0; i < this.cacheData2d.Length; i++)
				{
					this.cacheData2d[i] = null;
					this.zArray[i] = null;
				}
			}

			/// <summary>
			/// Integrates over the pinhole with CircleIntegrand from 0 to rmax; e.g. mll 0.305 and
			/// pinhole 1 give rp 0.305 and rmax = max(15.25, 0.61) = 15.25. The detection rule is
			/// switched to Gauss for the integration and restored afterward.
			/// </summary>
			public double GetValue(double rCoordinate, double zCoordinate, int channelIndex)
			{
				DiffractionParameters param = this.detectionDistributions[channelIndex].Parameters;
				this.IntegrandArray = this.CircleIntegrand;
				this.Rule = IntegrationRule.GaussLegendre;
				var oldRule = this.detectionDistributions[channelIndex].Rule;
				this.detectionDistributions[channelIndex].Rule = IntegrationRule.GaussLegendre;
				double mll = 0.61 * param.W / param.NAp;
				double rp = this.pinholeSizeAU * mll;
				double rmax = Math.Max(mll * 50, 2 * rp); // pinhole siye can reach domains of high intensities
				// List order for CircleIntegrand: the point's distance a from the pinhole centre,
				// z, the pinhole radius b, and the channel.
				double v = this.Integrate(0, rmax, Math.Abs(rCoordinate), zCoordinate, rp, channelIndex).Re;
				this.detectionDistributions[channelIndex].Rule = oldRule;
				return v;
			}

			/// <summary>
			/// Copies the distributions and the pinhole size; the caches start empty.
			/// </summary>
			public TheoreticalPSF.PolarConvolution Clone()
			{
				int count = this.detectionDistributions.Length;
				DiffractionIntegral[] diffs = new DiffractionIntegral[count];
				for (int i = 0; i < count; i++)
				{
					diffs[i] = this.detectionDistributions[i].Clone();
				}
				return new PolarConvolution(diffs) { pinholeSizeAU = this.pinholeSizeAU };
			}

			/// <summary>
			/// For each node r, s is the fraction of the circle of radius r around the intensity's
			/// centre that lies inside a disc of radius b whose centre is a away. Integrating s * r
			/// * I(r, z) over r gives the detection intensity over the disc divided by 2π.
			/// </summary>
			private unsafe Number[] CircleIntegrand(double[] x, params object[] list)
			{
				double a = (double)list[0];
				double z = (double)list[1];
				double b = (double)list[2];
				int dIndex = (int)list[3];
				int index = -1;

				// Cache rows are keyed by exact z, and a row holds intensities at the nodes of the
				// call that built it, so later calls for that z must use the same node set.
				if (zArray[dIndex] != null)
				{
					try
					{
						double[] temp = zArray[dIndex];
						index = Array.FindIndex(temp, n => n == z);
					}
					catch
					{
						index = -2;
					}
				}

				// On a miss, z and a new row are appended, and both arrays grow by copying into
				// arrays one entry longer.
				if (index < 0)
				{
					if (this.zArray[dIndex] == null) this.zArray[dIndex] = new double[0];
					index = this.zArray[dIndex].Length;
					double[] temp = new double[index + 1];
					this.zArray[dIndex].CopyTo(temp, 0);
					temp[index] = z;
					this.zArray[dIndex] = temp;
					if (this.cacheData2d[dIndex] == null)
					{
						this.cacheData2d[dIndex] = new double[0][];
					}
					if (this.cacheData2d[dIndex].Length <= index)
					{
						double[][] data2d = new double[index + 1][];
						this.cacheData2d[dIndex].CopyTo(data2d, 0);
						this.cacheData2d[dIndex] = data2d;
					}
					
					this.cacheData2d[dIndex][index] = new double[x.Length];
					for (int i = 0; i < x.Length; i++)
					{
						this.cacheData2d[dIndex][index][i] = this.detectionDistributions[dIndex].GetIntensity(x[i], z);
					}
				}

				Number[] y = new Number[x.Length];

				fixed (void* _x = x, _psfc = this.cacheData2d[dIndex][index])
				fixed (void* _y = y)
				{
					for (int i = 0; i < x.Length; i++)
					{
						double r = ((double*)_x)[i];

						double s;
						// Degenerate cases: with a = 0, the circle lies wholly inside when r < b;
						// with r = 0, the single point lies inside when a < b.
						if (a == 0.0d && r < b || (a < b && r == 0.0d))
						{
							s = 1.0d;
						}
						else if ((a == 0.0d && r >= b) || (a >= b && r == 0.0d))
						{
							s = 0.0d;
						}
						else
						{
							double tp;
							// Partial overlap when |a - b| ≤ r ≤ a + b. The law of cosines gives
							// the half angle of the arc inside the disc, and dividing by π gives
							// the fraction; e.g. a 0.2, b 0.305 and r 0.3 give cos 0.308 and s ≈
							// 0.400.
							if (r >= (tp = (b - a)) && r <= (a + b) && r >= (a - b))
							{
								double cosphi = (a * a + r * r - b * b) / (2.0d * a * r);
								s = Math.Acos(cosphi) * TheoreticalPSF.PiInv;
							}
							else
							{
								// Outside that band, the circle lies wholly inside when r < b - a
								// and wholly outside otherwise.
								s = r < tp ? 1 : 0;
							}
						}
						((Number*)_y)[i] = s * r * ((double*)_psfc)[i];
					}
				}
				return y;
			}
		}
	}
}
