/*
 * Holds the settings of a simple deconvolution step and resets them to defaults chosen by
 * instrument and algorithm. The constructor fills a table of eight default sets, one for each pair
 * of the LSM and WFM instruments with the four algorithms. ApplyParameterset copies the matching
 * set, or a fallback, into DcvContext and PsfContext. Defaults are applied when the Algorithm
 * setter sees a new value and when the observed Input changes; on an Input change, an unknown z
 * orientation is first forced to Minus. Every observed change then raises notifications for
 * Algorithm and the four enabled flags, since these are read from the shared contexts rather than
 * stored here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    [DataContextEntry("DeconvolutionSimpleViewModel")]
    public class DeconvolutionSimpleViewModel : DeconvolutionViewModel
    {
        /// <summary>
        /// The default table is filled here, so it is ready before any algorithm or input change
        /// calls ApplyParameterset; no defaults are applied yet, so the contexts keep their values
        /// until the first such change.
        /// </summary>
        public DeconvolutionSimpleViewModel() 
        {
            this.Function = new DeconvolutionApplicationSimple();
            this.Function.SetHasViewModel();
			this.FillDefaultParametersDictionary();
        }

        /// <summary>
        /// Reads and writes DcvContext directly. The setter applies defaults only on a real change,
        /// so choosing the algorithm already set keeps edited strength and flags, while a new
        /// choice overwrites all six settings for the current instrument.
        /// </summary>
        public DcvAlgorithm Algorithm
        {
            get
            {
                return this.DcvContext.Algorithm;
            }

            set
            {
                if (this.DcvContext.Algorithm != value)
                {
					this.DcvContext.Algorithm = value;

					// Apply new defaults
					this.ApplyParameterset(this.PsfContext.Instrument, this.DcvContext.Algorithm);
                }
            }
        }

        /// <summary>
        /// True when the algorithm appears among DcvContext.AlgorithmListItems. Like the three
        /// flags below, it is computed on each read and is refreshed only through the notifications
        /// raised in OnObservedObjectPropertyChanged.
        /// </summary>
        public bool IsNearestNeighbourEnabled
        {
            get
            {
                return this.IsAlgorithmItemEnabled(DcvAlgorithm.NearestNeighbour);
            }
        }

        public bool IsRegularizedInverseEnabled
        {
            get
            {
                return this.IsAlgorithmItemEnabled(DcvAlgorithm.RegularizedInverse);
            }
        }

        public bool IsFastIterativeEnabled
        {
            get
            {
                return this.IsAlgorithmItemEnabled(DcvAlgorithm.FastIterative);
            }
        }

        public bool IsConstrainedIterativeEnabled
        {
            get
            {
                return this.IsAlgorithmItemEnabled(DcvAlgorithm.ConstrainedIterative);
            }
        }


        protected override void OnObservedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			// Only an Input change resets the defaults; other observed changes leave edited
			// settings in place.
			if (e.PropertyName.Equals("Input"))
			{
				// Force maually z orientation if unknown 
				if (this.PsfParameter.Orientation == ZStackOrientation.Unknown)
				{
					// This runs before the defaults are applied, so a stack whose orientation is
					// unknown is treated as Minus from then on.
					this.PsfParameter.ForceOrientation(ZStackOrientation.Minus);
				}

				// Uses the instrument currently in PsfContext, so a new input resets strength and
				// flags for the current algorithm.
				this.ApplyParameterset(this.PsfContext.Instrument, this.DcvContext.Algorithm);
			}
					

            // The notifications follow the base handler and are raised for every observed
            // property, so bindings re-read the algorithm and the enabled flags after any context
            // change.
            base.OnObservedObjectPropertyChanged(sender, e);

            this.OnPropertyChanged("Algorithm");
            this.OnPropertyChanged("IsNearestNeighbourEnabled");
            this.OnPropertyChanged("IsRegularizedInverseEnabled");
            this.OnPropertyChanged("IsFastIterativeEnabled");
            this.OnPropertyChanged("IsConstrainedIterativeEnabled");
        }


		/// <summary>
		/// Looks up the pair in the default table and falls back to GetFallbackParameters for any
		/// pair not added in FillDefaultParametersDictionary. All six values are written every
		/// time, replacing manual edits. For example, LSM with ConstrainedIterative sets strength
		/// 8.0, turns manual strength, decay, background and correction on, and turns flicker off.
		/// </summary>
		private void ApplyParameterset(Instrument instrument, DcvAlgorithm algorithm)
		{
			InstrumentMethodTupel tupel = new InstrumentMethodTupel(instrument, algorithm);

			DefaultDcvParameters defaultParameter = null;

			if (defaultParametersDictionary.ContainsKey(tupel))
			{
				defaultParameter = defaultParametersDictionary[tupel];
			}
			else
			{
				defaultParameter = this.GetFallbackParameters();
			}
	
			// Get and apply defaults
			this.DcvContext.UseManualStrength = defaultParameter.Dcv_UseManualStrength;
			// Strength is written even when UseManualStrength is false, as for RegularizedInverse,
			// where it becomes 0.0.
			this.DcvContext.Strength = defaultParameter.Dcv_Strength;
			this.DcvContext.IsFlickerEnabled = defaultParameter.Dcv_IsFlickerEnabled;
			this.DcvContext.IsDecayEnabled = defaultParameter.Dcv_IsDecayEnabled;
			this.DcvContext.IsBkgrndEnabled = defaultParameter.Dcv_IsBkgrndEnabled;
			this.PsfContext.IsCorrectionEnabled = defaultParameter.Psf_IsCorrectionEnabled;

		}

		/// <summary>
		/// Returns a new set on each call: strength 4.0, manual strength on, every flag off.
		/// </summary>
		private DefaultDcvParameters GetFallbackParameters()
		{
			DefaultDcvParameters FallbackDefaultParameters;
			FallbackDefaultParameters = new DefaultDcvParameters(4.0, true, false, false, false, false);
			return FallbackDefaultParameters;
		}

		/// <summary>
		/// Read-only holder of one default set. The constructor takes strength, manual strength,
		/// flicker, decay, background and correction in that order, which differs from the field
		/// order, so positional bool arguments must follow the parameter list.
		/// </summary>
		private class DefaultDcvParameters
		{
			private double dcv_Strength = 4.0;
			private bool psf_IsCorrectionEnabled;
			private bool dcv_IsBkgrndEnabled;
			private bool dcv_IsDecayEnabled;
			private bool dcv_IsFlickerEnabled;
			private bool dcv_UseManualStrength;
			
			public DefaultDcvParameters(double dcv_Strength, bool dcv_UseManualStrength, bool dcv_IsFlickerEnabled, bool dcv_IsDecayEnabled, bool dcv_IsBkgrndEnabled, bool psf_IsCorrectionEnabled)
			{
				this.dcv_Strength = dcv_Strength;
				this.dcv_UseManualStrength = dcv_UseManualStrength;
				this.dcv_IsFlickerEnabled = dcv_IsFlickerEnabled;
				this.dcv_IsDecayEnabled = dcv_IsDecayEnabled;
				this.dcv_IsBkgrndEnabled = dcv_IsBkgrndEnabled;
				this.psf_IsCorrectionEnabled = psf_IsCorrectionEnabled;
			}

			public double Dcv_Strength
			{
				get
				{
					return this.dcv_Strength;
				}
			}

			public bool Dcv_UseManualStrength
			{
				get
				{
					return this.dcv_UseManualStrength;
				}
			}

			public bool Dcv_IsFlickerEnabled
			{
				get
				{
					return this.dcv_IsFlickerEnabled;
				}
			}


			public bool Dcv_IsDecayEnabled
			{
				get
				{
					return this.dcv_IsDecayEnabled;
				}
			}

			public bool Dcv_IsBkgrndEnabled
			{
				get
				{
					return this.dcv_IsBkgrndEnabled;
				}
			}

			public bool Psf_IsCorrectionEnabled
			{
				get
				{
					return this.psf_IsCorrectionEnabled;
				}
			}
		}

		/// <summary>
		/// Dictionary key. With no Equals or GetHashCode override, the struct's default value
		/// equality compares both fields, so two keys built from the same instrument and algorithm
		/// match.
		/// </summary>
		private struct InstrumentMethodTupel
		{
			private Instrument instrument;
			private DcvAlgorithm algorithm;

			public InstrumentMethodTupel(Instrument instrument, DcvAlgorithm algorithm)
			{
				this.instrument = instrument;
				this.algorithm = algorithm;
			}

			public Instrument Instrument
			{
				get
				{
					return this.instrument;
				}
			}

			public DcvAlgorithm Algorithm
			{
				get
				{
					return this.algorithm;
				}
			}
		}

		private class DCVDefaultParametersDictionary : Dictionary<InstrumentMethodTupel, DefaultDcvParameters>
		{

		}

		/// <summary>
		/// One table per view model, filled once in the constructor. Dictionary.Add throws on a
		/// duplicate pair, so each instrument and algorithm pair can be added only once.
		/// </summary>
		private DCVDefaultParametersDictionary defaultParametersDictionary = new DCVDefaultParametersDictionary();

		private void FillDefaultParametersDictionary()
		{
			const double LSM_Gamma = 4.0;
			const double LSM_Beta = 0.0;
			const bool LSM_IsFlickerEnabled = false;
			const bool LSM_IsDecayEnabled = false;
			
			const double WFM_Gamma = 4.0;
			const double WFM_Beta = 0.0;
			const bool WFM_IsFlickerEnabled = false;
			const bool WFM_IsDecayEnabled = false;

			// Used as the strength of both ConstrainedIterative entries.
			const double NNM_strength = 8.0;

			DefaultDcvParameters laserDefaultParameters;
			InstrumentMethodTupel laserRL;
			
			laserDefaultParameters = new DefaultDcvParameters(LSM_Gamma, true, LSM_IsFlickerEnabled, LSM_IsDecayEnabled, false, false);
			laserRL = new InstrumentMethodTupel(Instrument.Confocal, DcvAlgorithm.NearestNeighbour);
			this.defaultParametersDictionary.Add(laserRL, laserDefaultParameters);

			// R-B-C
			DefaultDcvParameters laserDefaultParametersRBC;
			InstrumentMethodTupel laserRL_RBC;
			// The strength argument here is LSM_Beta, 0.0, with manual strength off.
			laserDefaultParametersRBC = new DefaultDcvParameters(LSM_Beta, false, false, false, false, false);
			laserRL_RBC = new InstrumentMethodTupel(Instrument.Confocal, DcvAlgorithm.RegularizedInverse);
			this.defaultParametersDictionary.Add(laserRL_RBC, laserDefaultParametersRBC);



			// The two locals are reused; the table keeps the earlier instances, so reassigning the
			// locals does not change the NearestNeighbour entry.
			laserDefaultParameters = new DefaultDcvParameters(LSM_Gamma, true, LSM_IsFlickerEnabled, LSM_IsDecayEnabled, false, false);
			laserRL = new InstrumentMethodTupel(Instrument.Confocal, DcvAlgorithm.FastIterative);
			this.defaultParametersDictionary.Add(laserRL, laserDefaultParameters);

			DefaultDcvParameters laserDefaultParametersNN;
			InstrumentMethodTupel laserNN;
			laserDefaultParametersNN = new DefaultDcvParameters(NNM_strength, true, false, true, true, true);
			laserNN = new InstrumentMethodTupel(Instrument.Confocal, DcvAlgorithm.ConstrainedIterative);
			this.defaultParametersDictionary.Add(laserNN, laserDefaultParametersNN);



			DefaultDcvParameters wfDefaultParameters;
			InstrumentMethodTupel wfRL;
			// WFM with NearestNeighbour uses a literal 3.0 rather than WFM_Gamma.
			wfDefaultParameters = new DefaultDcvParameters(3.0, true, WFM_IsFlickerEnabled, WFM_IsDecayEnabled, false, false);
			wfRL = new InstrumentMethodTupel(Instrument.WideField, DcvAlgorithm.NearestNeighbour);
			this.defaultParametersDictionary.Add(wfRL, wfDefaultParameters);

			// R-B-C
			DefaultDcvParameters wfDefaultParametersRBC;
			InstrumentMethodTupel wfRL_RBC;
			wfDefaultParametersRBC = new DefaultDcvParameters(WFM_Beta, false, false, false, false, false);
			wfRL_RBC = new InstrumentMethodTupel(Instrument.WideField, DcvAlgorithm.RegularizedInverse);
			this.defaultParametersDictionary.Add(wfRL_RBC, wfDefaultParametersRBC);


			wfDefaultParameters = new DefaultDcvParameters(WFM_Gamma, true, WFM_IsFlickerEnabled, WFM_IsDecayEnabled, false, false);
			wfRL = new InstrumentMethodTupel(Instrument.WideField, DcvAlgorithm.FastIterative);
			this.defaultParametersDictionary.Add(wfRL, wfDefaultParameters);

			DefaultDcvParameters wfDefaultParametersNN;
			InstrumentMethodTupel wfNN;
			// Unlike the LSM entry, every flag is off here.
			wfDefaultParametersNN = new DefaultDcvParameters(NNM_strength, true, false, false, false, false);
			wfNN = new InstrumentMethodTupel(Instrument.WideField, DcvAlgorithm.ConstrainedIterative);
			this.defaultParametersDictionary.Add(wfNN, wfDefaultParametersNN);
		}

		/// <summary>
		/// A linear scan that compares each item's Value with the boxed enum through Equals, which
		/// matches on both type and value; an empty list makes every algorithm disabled.
		/// </summary>
		private bool IsAlgorithmItemEnabled(DcvAlgorithm algorithm)
		{
			for (int i = 0; i < this.DcvContext.AlgorithmListItems.Count; ++i)
			{
				if (this.DcvContext.AlgorithmListItems[i].Value.Equals(algorithm))
				{
					return true;
				}
			}

			return false;
		}
    }
} // Zenlelio.Micro.Processing.ViewModels
