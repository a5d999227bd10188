/*
 * Demonstrates how function properties drive their editor metadata. The constructor registers one
 * metadata entry per demo property, and keeps three of them in fields so they can be changed
 * later. UpdateMetadata first runs the base update. It then rewrites the label of AdjustedText,
 * swaps the item list behind ReplacedList, and copies HideBoolean and EnableBoolean onto the
 * Boolean entry. MultiRange stores its value per channel through the current-channel parameter
 * accessors, which HasMultiChannelPropertiesOverride enables by returning true. GetPrimitive
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	[Function("FunctionPropertyDemo", "Function for demonstrating the usage of function properties.")]
	class FunctionPropertyDemo : MultiDimensionalIPFunction1In1Out
	{
        public FunctionPropertyDemo()
        {
            // ReadOnly has a private setter, so this constructor is the only place it is assigned.
            ReadOnly = false;
            InputImage2 = "empty";

            // The instance held in the field is the one registered, so the changes made in
            // UpdateBooleanPropertyMetadata reach the entry the editor uses.
            Metadata.Add(booleanPropertyMetadata);

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Range", new RangeMetadata(-10, 100, 1)));

            // Each integer value is paired with the display name that follows it, from 0 to 3.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("List", new MetadataListItemCollection(0, "zero", 1, "one", 2, "two", 3, "three")));

            Metadata.Add(adjustedTextPropertyMetadata);

            // The registered collection is later replaced through the "ReplacedList" key, so that
            // key must match the property name.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ReplacedList", replacedListMetadataListItemCollection));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("MultiRange", new RangeMetadata(-10, 100, 0.1), 1.5));
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double MultiRange
        {
            // The key must match the name registered in the constructor, and the stored value is
            // cast to double.
            get { return (double) GetCurrentChannelParameterValue("MultiRange"); }
            set { SetCurrentChannelParameterValue("MultiRange", value); }
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        private object unknown = "test unknown";

        private readonly ImageProcessingFunctionPropertyMetadata booleanPropertyMetadata = new ImageProcessingFunctionPropertyMetadata("Boolean");

        private readonly ImageProcessingFunctionPropertyMetadata adjustedTextPropertyMetadata = new ImageProcessingFunctionPropertyMetadata("AdjustedText");

        private readonly MetadataListItemCollection replacedListMetadataListItemCollection = new MetadataListItemCollection(0, "zero", 1, "one", 2, "two", 3, "three");

        /// <summary>
        /// This list holds the same values 0 to 3 as replacedListMetadataListItemCollection, but
        /// with other display names.
        /// </summary>
        private readonly MetadataListItemCollection replacedList1MetadataListItemCollection = new MetadataListItemCollection(0, "null", 1, "eins", 2, "zwei", 3, "drei");
        
        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public object InputImage2 { get; set; }
		
		[FunctionProperty]
		public bool Boolean { get; set; }
        
        [FunctionProperty]
        public Visibility HideBoolean { get; set; }

        [FunctionProperty]
        public bool EnableBoolean { get; set; }
        
        [FunctionProperty]
        public bool ReadOnly { get; private set; }

        [FunctionProperty]
        public double Range { get; set; }

        [FunctionProperty]
        public object Unknown
        {
            get { return unknown; }
            set { unknown = value; }
        }
        
        [FunctionProperty]
        public int List { get; set; }

        [FunctionProperty]
        public bool AdjustedText { get; set; }

        [FunctionProperty]
        public int ReplacedList { get; set; }

        /// <summary>
        /// The base update runs first, so the three adjustments below act on metadata the base has
        /// already refreshed.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            UpdateAdjustedTextMetadata();

            UpdateReplacedListMetadata();

            UpdateBooleanPropertyMetadata();
        }

        private void UpdateBooleanPropertyMetadata()
        {
            booleanPropertyMetadata.Visibility = HideBoolean;
            booleanPropertyMetadata.IsEnabled = EnableBoolean;
        }

        private void UpdateReplacedListMetadata()
        {
            // Any value other than 0 selects the alternative list. For example, ReplacedList = 2
            // shows the "null/eins/zwei/drei" names.
            Metadata["ReplacedList"].ValueMetadata = ReplacedList == 0 ? replacedListMetadataListItemCollection : replacedList1MetadataListItemCollection;
        }

        private void UpdateAdjustedTextMetadata()
        {
            // When AdjustedText is false, the label falls back to the entry's Name, which is
            // "AdjustedText" here.
            adjustedTextPropertyMetadata.Text = AdjustedText ? "IsAdjusted" : adjustedTextPropertyMetadata.Name;
        }

        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            return null;
        }
    }
}
