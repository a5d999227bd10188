/*
 * Holds the focus map settings: relative or absolute focus, whether images are stored at the focus
 * or as a Z stack, whether the sharpness search is skipped, the search limits and step, scan frame
 * rate, positioning forerun and TlFlashIntensity. It also holds two nested sets, for sharpness
 * measurement and for the focus point strategy. The nested sets are created on first access,
 * replaced with their own clones by Clone, and stored as child elements. GetExpectedRange passes
 * the limits and step to ZStackCalculations.GetSliceCount and reports a Z range only when Z-stack
 * images are stored.
 */
#region Using Directives

#region System

using System.Windows;

#endregion

#region Axio Imager

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

#endregion

#endregion

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// This class holds the data for the FocusMapSetup.
	/// </summary>
	[DimensionSetup(SetupName = "FocusMapSetup", Dimension = ImageDimension.AutofocusMap, Context = ExperimentBlockAttribute.ContextMode.General)]
	public class FocusMapSetup : DimensionSetup
	{
		/// <summary>
		/// The Default constants serve only as fallbacks in LoadFromXmlCore. The properties have no
		/// initializers, so a new instance holds false and 0 everywhere until it is loaded.
		/// </summary>
		internal const bool DefaultIsRelativ = true; // use relative focus position
		internal const bool DefaultStoreImages = false; // store images during focus
		internal const bool DefaultSkipSharpnessMeasure = false; // skip focus search
		internal const double DefaultLowerLimit = -100; // number of slices below and above focus point
		internal const double DefaultUpperLimit = 100;
		internal const double DefaultStepSize = 10; // distance between planes
		internal const double DefaultScanFrameRate = 29.7; // scan speed during focus search
		internal const double DefaultPositioningForerun = 1; //in s (StartPosition = configured - PositioningForerun)
		internal const double DefaultTlFlashIntensity = 100;


		#region Properties

		/// <summary>
		/// Gets/sets the use relative focus flag.
		/// </summary>
		public bool IsRelativ { get; set; }

		/// <summary>
		/// Gets/sets the store images flag.
		/// </summary>
		public bool StoreImageAtFocus { get; set; }

		/// <summary>
		/// Gets/sets the store images flag.
		/// </summary>
		public bool StoreImageZstack { get; set; } 

		/// <summary>
		/// Gets/sets the skip sharpness measure flag.
		/// </summary>
		public bool SkipSharpnessMeasure { get; set; } 
		
		/// <summary>
		/// Gets/sets the lower limit of the focus range.
		/// </summary>
		public double LowerLimit { get; set; } 

		/// <summary>
		/// Gets/sets the upper limit of the focus range.
		/// </summary>
		public double UpperLimit { get; set; }
		
		/// <summary>
		/// Gets/sets the step size of the focus range.
		/// </summary>
		public double StepSize { get; set; }

		/// <summary>
		/// Gets/sets the sharpness measure set.
		/// </summary>
		public Zenlelio.Micro.Devices.Compounds.AutofocusSharpnessMeasureSet SharpnessMeasureSet
		{
			// Created on first read, so Clone, LoadFromXmlCore and SaveToXmlCore always get an
			// instance. Assigning null just makes the next read create a new empty set.
			get { return sharpnessMeasureSet ?? (sharpnessMeasureSet = new AutofocusSharpnessMeasureSet()); }
			set { sharpnessMeasureSet = value; }
		}

		/// <summary>
		/// Gets/sets the strategy to evaluate the focus planes.
		/// </summary>
		public FocusPointStrategySet FocusPointStrategy
		{
			get
			{
				if (focusPointStrategySet == null)
				{
					focusPointStrategySet = new FocusPointStrategySet();
				}
				return focusPointStrategySet;
			}
			set { focusPointStrategySet = value; }
		}

		/// <summary>
		/// Gets/sets the scan frame rate during focus search.
		/// </summary>
		public double ScanFrameRate { get; set; }

		/// <summary>
		/// Gets the positioning forerun.
		/// </summary>
		/// <value>The positioning forerun.</value>
		public double PositioningForerun { get; private set; }

		/// <summary>
		/// Gets/sets the TL flash LED intensity.
		/// </summary>
		public double TlFlashIntensity
		{
			get;
			set;
		}
		#endregion

		#region ICopyable Members

		/// <summary>
		/// Copies this instance.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			var setup = new FocusMapSetup();
			SetClone(setup, this);

			setup.IsRelativ = IsRelativ;
			setup.StoreImageAtFocus = StoreImageAtFocus;
			setup.StoreImageZstack = StoreImageZstack;
			setup.SkipSharpnessMeasure = SkipSharpnessMeasure;

			setup.LowerLimit = LowerLimit;
			setup.UpperLimit = UpperLimit;
			setup.StepSize = StepSize;
			setup.ScanFrameRate = ScanFrameRate;
			// PositioningForerun has a private setter, so Clone and LoadFromXmlCore are the only
			// places that set it; a new instance holds 0 until loaded.
			setup.PositioningForerun = PositioningForerun;
			setup.TlFlashIntensity = TlFlashIntensity;

			// Both nested sets are replaced with the results of their own Clone, so the copy does
			// not hold the source's instances. The getters guarantee both exist before Clone is
			// called on them.
			setup.SharpnessMeasureSet = (Zenlelio.Micro.Devices.Compounds.AutofocusSharpnessMeasureSet)this.SharpnessMeasureSet.Clone();
			setup.FocusPointStrategy = (FocusPointStrategySet)this.FocusPointStrategy.Clone();

			return setup;
		}

		#endregion

		/// <summary>
		/// Gets the expected range of this dimension setup.
		/// </summary>
		/// <returns></returns>
		public override ImageDimensionRange GetExpectedRange()
		{
			// The slice count is computed before the StoreImageZstack test. Only when Z-stack
			// images are stored is an ImageDimensionRange for ImageDimension.Z built from 0 and
			// that count; otherwise the result is null.
			int steps = ZStackCalculations.GetSliceCount(LowerLimit, UpperLimit, StepSize);
			if( !StoreImageZstack )
				return null;
			return new ImageDimensionRange(ImageDimension.Z, 0, steps);
		}

		#region Xml Storage

		/// <summary>
		/// Loads the experiment from xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
            base.LoadFromXmlCore(st);

            // general--------------
            IsRelativ = st.GetElementValue("IsRelativ", DefaultIsRelativ);
            StoreImageAtFocus = st.GetElementValue("StoreImageAtFocus", DefaultStoreImages);
            // StoreImageAtFocus and StoreImageZstack share DefaultStoreImages, so a document
            // lacking either gets false.
            StoreImageZstack = st.GetElementValue("StoreImageZstack", DefaultStoreImages);
            SkipSharpnessMeasure = st.GetElementValue("SkipSharpnessMeasure", DefaultSkipSharpnessMeasure);

            //limits-------------
            LowerLimit = st.GetElementValue("LowerLimit", DefaultLowerLimit);
            UpperLimit = st.GetElementValue("UpperLimit", DefaultUpperLimit);
            StepSize = st.GetElementValue("StepSize", DefaultStepSize);
            ScanFrameRate = st.GetElementValue("ScanFrameRate", DefaultScanFrameRate);
            PositioningForerun = st.GetElementValue("PositioningForerun", DefaultPositioningForerun);
            TlFlashIntensity = st.GetElementValue("TlFlashIntensity", DefaultTlFlashIntensity);

            //advanced---------------------
            st.LoadElementData("SharpnessMeasureSet", SharpnessMeasureSet);
            st.LoadElementData("FocusPointStrategySet", FocusPointStrategy);
		}

		/// <summary>
		/// Saves the experiment to xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
            // general--------------
            st.SetElementValue("IsRelativ", IsRelativ);
            st.SetElementValue("StoreImageAtFocus", StoreImageAtFocus);
            st.SetElementValue("StoreImageZstack", StoreImageZstack);
            st.SetElementValue("SkipSharpnessMeasure", SkipSharpnessMeasure);

            //limits-------------
            st.SetElementValue("LowerLimit", LowerLimit);
            st.SetElementValue("UpperLimit", UpperLimit);
            st.SetElementValue("StepSize", StepSize);
            st.SetElementValue("ScanFrameRate", ScanFrameRate);
            st.SetElementValue("PositioningForerun", PositioningForerun);
            st.SetElementValue("TlFlashIntensity", TlFlashIntensity);

            //advanced---------------------
            st.SaveAddElementData("SharpnessMeasureSet", SharpnessMeasureSet);
            // The strategy is stored under FocusPointStrategySet, not under the property name
            // FocusPointStrategy, and LoadFromXmlCore must use the same name.
            st.SaveAddElementData("FocusPointStrategySet", FocusPointStrategy);

            // The base class is saved after this class's elements, the reverse of LoadFromXmlCore,
            // which reads the base first.
            base.SaveToXmlCore(st);
		}
		#endregion

		#region Members

		/// <summary>
		/// Backing fields for the lazily created nested sets. Read them only through the
		/// properties, which create them when null.
		/// </summary>
		AutofocusSharpnessMeasureSet sharpnessMeasureSet;
		FocusPointStrategySet focusPointStrategySet;

		#endregion

	}
}
