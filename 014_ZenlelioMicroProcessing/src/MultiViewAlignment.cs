/*
 * Registers the views of a multi-view image by intensity and can fuse them, including two-sided
 * illumination fusion, by holding a registration object, a fusion transform, a concatenation and a
 * dual-side fusion. Most public properties read and write those inner objects directly, so their
 * state, not this class, holds the settings. The constructor builds the inner objects, merges the
 * fusion transform's metadata into its own and pushes metadata defaults back through the
 * forwarding properties. UpdateMetadata and OnInputChanged refresh the choices offered by briefly
 * giving the inner objects this function's input and then restoring their previous input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
	[Zenlelio.Micro.Reflection.Function("MultiViewAlignment", "This function aligns the views in a multi view image using intensities.")]
	[ImageProcessing(1, 1, AffectedImageParts.ImageMetadata, CanProcessMultiBlockImages = true,
		SupportedImageTypes = SupportedImageTypes.IImage)]
	public class MultiViewAlignment : MultiDimensionalIPFunction1In1Out
	{
		#region members

		/// <summary>
		/// When set, its progress report wraps the base progress in GetProgressInfo; otherwise the
		/// base progress is returned as is.
		/// </summary>
		private FunctionComposer composer;

		/// <summary>
		/// Holds quality, registration method, pre-registration method, subset and diagnostic
		/// settings, all exposed through the forwarding properties below.
		/// </summary>
		private MultiViewRegistration registration;
		/// <summary>
		/// Holds the fusion flag, fusion method, blending, ROI bounds, interpolation, size and
		/// register dimension settings exposed below.
		/// </summary>
		private FusionTransform fusionTransform;

		private Concatenate concatenate;
		private DualSideFusion dualSideFusion;

		private bool isotropicOutput;

		#endregion Members.

		/// <summary>
		/// Default constructor
		/// </summary>
		public MultiViewAlignment()
		{
			// These concatenation settings are fixed here and no property changes them.
			concatenate = new Concatenate();
			concatenate.KeepInputData = true;
			concatenate.ForceToUniformity = true;
			concatenate.NumberOfInputs = 1;

			dualSideFusion = new DualSideFusion();
			dualSideFusion.MaxMemoryLoadPercentage = 50;

			registration = new MultiViewRegistration(); 
			fusionTransform = new FusionTransform();


			foreach (var metaItem in fusionTransform.Metadata)
			{
				if (!this.Metadata.ContainsKey(metaItem.Key))
				{
					Metadata.Add(metaItem.Value);
				}
			}

			// Pairs each fusion method with its display text. StripFusion is not offered, matching
			// the DualSideFusion setter, which ignores it.
			MetadataListItemCollection itemColl = new MetadataListItemCollection(new object[]
			{
                ProjectionMethod.Average,
				"@ProjectionMethod_Average|Average",
                ProjectionMethod.WeightedDftAverage,
			    "@ProjectionMethod_WeightedDftAverage|WeightedDftAverage",
				ProjectionMethod.Maximum,
				"@ProjectionMethod_Maximum|Maximum"
			});

			// The default is whatever method dualSideFusion holds after construction. Both
			// dual-side entries start hidden, and only DualSideFusion is made visible later, by
			// UpdateMetadata.
			Metadata.Add(new FunctionPropertyMetadata("DualSideFusion", itemColl, dualSideFusion.FusionMethod));
			Metadata.Add(new FunctionPropertyMetadata("DualSideFusionRoiBounds", null));			
			Metadata["DualSideFusion"].Visibility = System.Windows.Visibility.Collapsed;
			Metadata["DualSideFusionRoiBounds"].Visibility = System.Windows.Visibility.Collapsed;

			// The full enum list built here is cleared and refilled per input in
			// UpdatePreRegistrationMetadata.
			Metadata.Add(new FunctionPropertyMetadata("PreRegistrationMethod",
				MetadataListItemCollection.ForEnum(typeof(PreRegisterMethods), "RegistrationMethod"), PreRegisterMethods.TransHardwareRotation, ShowAllMode.ReadOnly));
			Metadata.Add(new FunctionPropertyMetadata("RegistrationMethod", 
				MetadataListItemCollection.ForEnum(typeof(RegisterMethod), "RegistrationMethod"), RegisterMethod.PreRegisterOnly, ShowAllMode.ReadOnly));
            itemColl = MetadataListItemCollection.ForEnum(typeof(RegistrationQuality), "RegistrationQuality");
			Metadata.Add(new FunctionPropertyMetadata("Quality", itemColl, RegistrationQuality.Medium, ShowAllMode.ReadOnly));
			Metadata.Add(new FunctionPropertyMetadata("IsotropicOutput"));
			Metadata.Add(new FunctionPropertyMetadata("DiagnosticInfo"));
			Metadata.Add(new FunctionPropertyMetadata("RegistrationSubset"));
			Metadata["ForceSizes"].DefaultValue = false;

			// Writes the metadata defaults through the forwarding properties, so the inner objects
			// start with the values the panel shows as defaults.
			RegistrationMethod     = Metadata["RegistrationMethod"].GetDefaultValue<RegisterMethod         >();
			PreRegistrationMethod  = Metadata["PreRegistrationMethod"].GetDefaultValue<PreRegisterMethods >();
			ForceSizes             = Metadata["ForceSizes"].GetDefaultValue<bool>();

            this.CanRoiProcessing = false;
		} // End public MultiViewAlignment ().

		/// <summary>
		/// Returns or sets if the output should be isotrop
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public bool IsotropicOutput
		{
			// Stored only in this object and not passed to any inner object.
			get { return isotropicOutput; }
			set { isotropicOutput = value; }
		}

		/// <summary>
		/// Registration quality.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public RegistrationQuality Quality
		{
			get { return registration.Quality; }
			set { registration.Quality = value; }
		} // End public RegistrationQuality Quality {get;set;}.

		/// <summary>
		/// Mode of registration.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public RegisterMethod RegistrationMethod
		{
			get { return registration.RegistrationMethod; }
			set { registration.RegistrationMethod = value;}
		} // End public RegistrationMethod RegistrationMethod {get;set;}.

		/// <summary>
		/// Pre-registration method.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public PreRegisterMethods PreRegistrationMethod
		{
			get { return registration.PreRegistrationMethod; }
			set { registration.PreRegistrationMethod = value;}
		} // End public PreRegisterMethod PreRegistrationMethod {get;set;}.

		/// <summary>
		/// Returns or sets the input bounds used for registration
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public String RegistrationSubset
		{
			get { return registration.RegistrationSubset; }
			set { registration.RegistrationSubset = value; }
		}

		/// <summary>
		/// Returns or sets if additional diagnostic info should be generated
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public bool DiagnosticInfo
		{
			// The getter reads only registration; the setter writes both objects so they stay in
			// step.
			get { return registration.DiagnosticInfo; }
			set 
			{
				fusionTransform.DiagnosticInfo = value;
			    registration.DiagnosticInfo = value; 
			}
		}

		/// <summary>
		///  Flag indicating whether fusion should be performed.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public bool Fusion
		{
			get { return fusionTransform.Fusion; }
			set { fusionTransform.Fusion = value; }
			
		} // End public bool Fusion {get;set;}.

		/// <summary>
		/// Fusion method.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public ProjectionMethod FusionMethod
		{
			get { return fusionTransform.FusionMethod; }
            set { fusionTransform.FusionMethod = value; }
		} // End public ProjectionMethod FusionMethod {get;set;}.

        [Zenlelio.Micro.Reflection.FunctionProperty()]
        public int BlendingOverlap
        {
            get { return fusionTransform.BlendingOverlap; }
            set { fusionTransform.BlendingOverlap = value; }
        }

        [Zenlelio.Micro.Reflection.FunctionProperty()]
        public FusionBoundsList FusionRoiBounds
        {
            get { return fusionTransform.FusionRoiBounds; }
            set { fusionTransform.FusionRoiBounds = value; }
        }

		public float RoiThreshold
		{
			get { return fusionTransform.RoiThreshold; }
			set { fusionTransform.RoiThreshold = value; }
		}
        
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public bool ForceSizes
		{
			get { return fusionTransform.ForceSizes; }
			set { fusionTransform.ForceSizes = value; }
		}

		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public Interpolation Interpolation
		{
			get { return fusionTransform.Interpolation; }
			set { fusionTransform.Interpolation = value; }
		}

		/// <summary>
		/// Dimension for registration.
		/// </summary>
		[Zenlelio.Micro.Reflection.FunctionProperty()]
		public ImageDimension RegisterDimension
		{
			get { return fusionTransform.RegisterDimension; }
			set { fusionTransform.RegisterDimension = value; }

		} // End public RegisterDimension RegisterDimension {get;set;}.

        [Zenlelio.Micro.Reflection.FunctionProperty()]
        public ProjectionMethod DualSideFusion
        {
            get { return dualSideFusion.FusionMethod; }
            // StripFusion is ignored without notice and the previous method is kept.
            set { if (value != ProjectionMethod.StripFusion) dualSideFusion.FusionMethod = value; }
        } // End public DualSideFusion DualSideFusion {get;set;}.

        [Zenlelio.Micro.Reflection.FunctionProperty()]
      	public FusionBoundsList DualSideFusionRoiBounds
        {
            get { return dualSideFusion.FusionRoiBounds; }
            set { dualSideFusion.FusionRoiBounds = value; }
        }
     
        /// <summary>
        /// Omit the transformation of the (second and higher) input images.
        /// </summary>
        public bool OmitTransformation { get; set; }

		/// <summary>
		/// Abnormality delegate.
		/// </summary>
		public AbnormalityDelegate Abnormality
		{
			get { return fusionTransform.Abnormality; }
			set { fusionTransform.Abnormality = value; }
		} // End public AbnormalityDelegate Abnormality {get;set;}.

		public TransformableItemsCollection TransformationItems
		{
			// Exposes the registration object's item collection directly, so changes to it affect
			// the registration itself.
			get { return registration.RegisterItems; }
		}

		/// <summary>
		/// Returns progress information.
		/// </summary>
		/// <returns>progress info.</returns>
		public override ProgressInfo GetProgressInfo()
		{
			// Reads the field once so that the null check and the call use the same reference.
			FunctionComposer fc = this.composer;
			ProgressInfo pi = base.GetProgressInfo();

			if (fc != null)
			{
				return fc.GetProgressInfo(pi);
			} // End if  (fc != null).
			else
			{
				return pi;
			} // End else (fc != null).
		} // End public override ProgressInfo GetProgressInfo ().

		/// <summary>
		/// Updates the meta data objects
		/// </summary>
		public override void UpdateMetadata()
		{			
			base.UpdateMetadata();

			// The dimension settings must reach registration before UpdatePreRegistrationMetadata
			// calls registration.UpdateMetadata.
			fusionTransform.Dimension3rd = this.Dimension3rd;

			registration.Dimension3rd = this.Dimension3rd;
			registration.RegisterDimension = RegisterDimension;

			UpdateRegisterDimensionMetadata();
		    UpdatePreRegistrationMetadata();

			if (Input != null)
			{
				// For example, SizeI of 2 shows the dual-side fusion choice and SizeI of 1 hides
				// it. DualSideFusionRoiBounds is not touched here and stays collapsed.
				Metadata["DualSideFusion"].Visibility = (Input.Bounds.SizeI > 1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}
		}
      
		/// <summary>
		/// Called when the input has changed.
		/// </summary>
		protected override void OnInputChanged()
		{
			base.OnInputChanged();

			// Drops outputs computed for the previous input.
			this.concatenate.Output = null;
			this.dualSideFusion.Output = null;

			// Registration is given the new input only long enough to read HasEstimates and set
			// the pre-registration method, then gets its old input back.
			IImage temp = registration.Input;
			registration.Input = Input;
		    
			// With estimates the metadata default is used. Without them the value combines the
			// HardwareRotation and TransHardwareRotation flags.
			PreRegistrationMethod = (registration.HasEstimates)
                               ? Metadata["PreRegistrationMethod"].GetDefaultValue<PreRegisterMethods>()
                                 : (PreRegisterMethods.HardwareRotation | PreRegisterMethods.TransHardwareRotation);
			registration.Input = temp;
		} // End protected override void OnInputChanged ().

		/// <summary>
		/// Called on pre execute.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			// Internal state is reset before the data checks run on this function.
			ResetInternalState();
			ClassDataChecks.CheckData(this);
		} // End protected override void PreExecuteOverride ().

		protected override ImageProcessingPrimitive GetPrimitive()
		{
			return null;
		}

        protected override string[] GetParameterValues()
        {
            var paraList = base.GetParameterValues();
            // Only when dual-side ROI bounds are set are the base entries for them replaced by one
            // numbered entry per bound.
            if (this.DualSideFusionRoiBounds != null)
            {
                var param = new List<string>();
                foreach (var p in paraList)
                    if (p.StartsWith("DualSideFusionRoiBounds") == false)
                        param.Add(p);
                int i = 0;
                // The pre-increment numbers entries from 1. For example, bounds [a, null, b] give
                // "DualSideFusionRoiBounds1: a", "empty" and "DualSideFusionRoiBounds2: b",
                // because a null adds "empty" without advancing the counter.
                this.DualSideFusionRoiBounds.ForEach(x => param.Add(x != null ? "DualSideFusionRoiBounds" + ++i + ": " + x.ToString() : "empty"));
                // Sorting merges the new entries in among the other parameters.
                param.Sort();
                return param.ToArray();
            }
            return paraList;
        }

		private void UpdateRegisterDimensionMetadata()
		{
			// The fusion transform computes its register dimension list from this function's
			// input, and then its previous input is restored.
			IImage temp = this.fusionTransform.Input;
			fusionTransform.Input = Input;
			fusionTransform.UpdateMetadata();
			fusionTransform.Input = temp;

			// The list is read from the fusion transform's own metadata, not from this function's.
			MetadataListItemCollection itemColl = fusionTransform.Metadata.GetValueMetadata<MetadataListItemCollection>("RegisterDimension");

            // An empty list hides the RegisterDimension setting instead of showing it with no
            // choices.
            Metadata["RegisterDimension"].Visibility = (itemColl.Count == 0) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			Metadata["RegisterDimension"].ValueMetadata = itemColl;
		}

		private void UpdatePreRegistrationMetadata()
		{
			if (Input != null)
			{
				MetadataListItemCollection itemColl = Metadata.GetValueMetadata<MetadataListItemCollection>("PreRegistrationMethod");
				// Refills the list object already held in the metadata rather than replacing it.
				itemColl.Clear();
				MetadataListItemCollection allItemColl = MetadataListItemCollection.ForEnum(typeof(PreRegisterMethods), "PreRegisterMethod");

				IImage imgParent = registration.Input;
				registration.Input = Input;
				registration.UpdateMetadata();

				// Without estimates, every item whose value carries the HardwareRotation flag bit
				// is left out; with estimates, the whole enum list is offered.
				if (!registration.HasEstimates)
				{
					foreach (MetadataListItem item in allItemColl)
					{
                        if (((PreRegisterMethods)item.Value & PreRegisterMethods.HardwareRotation) == 0)
							itemColl.Add(item);
					}
				}
				else
				{
					foreach (MetadataListItem item in allItemColl)
					{
						itemColl.Add(item);
					}
				}

				// Gives registration back the input it had before this refresh.
				registration.Input = imgParent;
			}
		}

		private double GetWeight(bool isNonUniform, bool isMultiIllumination)
		{
			double weight = OmitTransformation ? 1.0 : 2.0;
			if (isNonUniform)
				weight++;
            if (isMultiIllumination)
                weight++;

			return 1.0 / weight;
		}
	} // End class MultiViewAlignment.
} // End namespace Zenlelio.Micro.Processing.
