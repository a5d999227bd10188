/*
 * Sets up a forward Fourier transform function on top of the FFT base. The constructor registers
 * Dimension, BlockShift and TransformTiles as editable metadata, and TransformTiles stays hidden
 * unless the input document is tiled. When the input or the metadata changes, tile visibility is
 * refreshed first and the dimension list is rebuilt after it, because that list depends on
 * Dimension3rd. Before a run, the current Dimension3rd is saved and forced to None (single planes) for X, Y
 * and XY, and the split mode is taken from TransformTiles. After the run, the saved value is
 * restored, so the user's setting survives execution.
 */
using System.Linq;
using System.Text;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;

//  Transformations and filters

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Performs a fast 1-3 dimensional real to complex Fourier transform of arbitrary
    /// length in any direction. The result image is complex valued and in
    /// case of RGB a RGB complex valued image.
    /// </summary>
	[Function("FFTForward", "Performs a fast 1-3 dimensional real to complex Fourier transform of arbitrary length in any direction. The result image is complex valued and in case of RGB a RGB complex valued image.")]
	public class FFTForward : FFT
	{
        /// <summary>
        /// Holds the Dimension3rd value from before PreExecuteOverride overwrote it, and
        /// PostExecuteOverride restores from it. Its value only matters between those two calls.
        /// </summary>
        private ThirdProcessingDimension overridden3rdDimension;

        /// <summary>
        /// Constructs a new instance of the <see cref="FFTForward"/> class.
        /// </summary>
        public FFTForward()
		{
            // Add metadata properties to dictionary.
            MetadataListItemCollection dimensionVM = new MetadataListItemCollection
            {
                new MetadataListItem(ProcessingDimensions.X, "@ProcessingDimension_X|X"),
                new MetadataListItem(ProcessingDimensions.Y, "@ProcessingDimension_Y|Y"),
                new MetadataListItem(ProcessingDimensions.XY, "@ProcessingDimension_XY|XY"),
            };
            // Dimension offers only X, Y and XY at first and defaults to XY, and
            // UpdateDimensionMetadata may later reshape this list.
            Metadata.Add(new FunctionPropertyMetadata("Dimension", dimensionVM, ProcessingDimensions.XY));
            Metadata.Add(new FunctionPropertyMetadata("BlockShift", null, false));
            Metadata.Add(new FunctionPropertyMetadata("TransformTiles", null, false));

            // Initalize values from metadata with defaults.
            Metadata["Dimension"].Text = Localizer.Instance.GetString("DFTViewerPlugin_Dimension", "Dimension");
            Metadata["BlockShift"].Text = Localizer.Instance.GetString("DFTViewerPlugin_BlockShift", "BlockShift");
            Metadata["TransformTiles"].Text = Localizer.Instance.GetString("DFTViewerPlugin_TransformTiles", "TransformTiles");

            // Dimension3rd must be set before UpdateDimensionMetadata runs at the end of the
            // constructor, because the dimension list items are built from it.
            Dimension3rd = ThirdProcessingDimension.None;
            IsInvers = false;
            // The defaults are read back from the metadata entries registered above, so the
            // properties and the metadata start with the same values.
            Dimension = Metadata["Dimension"].GetDefaultValue<ProcessingDimensions>();
            BlockShift = Metadata["BlockShift"].GetDefaultValue<bool>();
            TransformTiles = Metadata["TransformTiles"].GetDefaultValue<bool>();
            // TransformTiles starts hidden, and UpdateTransformTilesMetadata shows it only for
            // tiled input.
            Metadata["TransformTiles"].Visibility = Visibility.Collapsed;

            // Property overriden in PostExecuteOverride().
            overridden3rdDimension = ThirdProcessingDimension.None;

            // This may replace Dimension with the value returned by ManageDimensionListItems, if
            // that value is not among the items it keeps.
            UpdateDimensionMetadata();
        }

        /// <summary>
        /// Gets or sets the dimension for the transformation. It can be in x, y, xy direction.
        /// </summary>
        [FunctionProperty]
        public new ProcessingDimensions Dimension
        {
            // Storage stays in the base FFT, so this redeclared property and the base member
            // always read and write the same value.
            get { return base.Dimension; }
            set { base.Dimension = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a block shift should be used. This should be activated
        /// for spatial operations.
        /// </summary>
        [FunctionProperty]
        public new bool BlockShift
        {
            get { return base.BlockShift; }
            set { base.BlockShift = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tiled images should be treated as a tiled transform.
        /// In case of false the full image is taking into account for the tansformation.
        /// </summary>
        [FunctionProperty]
        public bool TransformTiles { get; set; }
		#region Function-Interface

        /// <summary>
        /// Updates the active metadata to the current state of the input image document.
        /// </summary>
        /// <remarks>If the input image succeeds the image tiles criteria in constructer TransformTiles is set 
        /// explicitly visible</remarks>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Tiles are updated before dimensions, matching OnInputChanged, so both paths leave
            // the metadata in the same state.
            UpdateTransformTilesMetadata();
            UpdateDimensionMetadata();
        }

        /// <summary>
        /// For input image changes the input image of this instance.
        /// </summary>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            UpdateTransformTilesMetadata();
            UpdateDimensionMetadata();
        }

        /// <summary>
        /// Prepares the execution.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Remember the 3rd dimension, it is restored in PostExecuteOverride().
            overridden3rdDimension = Dimension3rd;

            // Set 3rd dimension transform to any two first components of image.
            switch (Dimension)
            {
                // All three listed cases force a single-plane transform. Any other Dimension value
                // leaves Dimension3rd as the user set it.
                case ProcessingDimensions.X:
                case ProcessingDimensions.Y:
                case ProcessingDimensions.XY:
                    Dimension3rd = ThirdProcessingDimension.None;
                    break;
            }

            // This must be set before base.PreExecuteOverride. With TransformTiles true each tile
            // is transformed on its own; otherwise the whole image is transformed.
            ImageAccessorSplitMode = TransformTiles ? ImageSubsetSplitMode.ImageTiles : ImageSubsetSplitMode.FullImages;
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Cleans up after executing.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // The base cleanup runs first, and the user's third dimension is put back afterwards.
            base.PostExecuteOverride();

            // The value is written back only when the pre-execute switch actually changed it.
            if (Dimension3rd != overridden3rdDimension)
            {
                Dimension3rd = overridden3rdDimension;
            }
        }
		#endregion
		#region non-Function-Interface

        /// <summary>
        /// Updates the TransformTiles property of this instance.
        /// </summary>
        private void UpdateTransformTilesMetadata()
        {
            ImageDocument doc = Input as ImageDocument;
            // A null or non-tiled input hides the option and also resets TransformTiles to false,
            // so a hidden option cannot stay switched on.
            if (doc != null && doc.Bounds.IsTiles)
            {
                Metadata["TransformTiles"].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata["TransformTiles"].Visibility = Visibility.Collapsed;
                TransformTiles = false;
            }
        }

        /// <summary>
        /// Updates the list items of the dimension metadata of this instance.
        /// </summary>
        private void UpdateDimensionMetadata()
        {
            // This is null when the Dimension entry carries no list collection, and in that case
            // Dimension is left unchanged.
            MetadataListItemCollection dimensionVM = Metadata.GetValueMetadata<MetadataListItemCollection>("Dimension");
            if (dimensionVM != null)
            {
                // Refresh the meta-data list items, which are shown in GUI. 
                Dimension = dimensionVM.ManageDimensionListItems(Dimension, Dimension3rd);
            }
       }
        #endregion
	}
}
