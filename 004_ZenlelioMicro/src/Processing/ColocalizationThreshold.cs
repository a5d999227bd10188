/*
 * Computes Costes colocalization thresholds for two planes of one input image, picked by
 * IndexHorizontal and IndexVertical along the third processing dimension. Setting Input flags a
 * change and reruns UpdateMetadata, which resets the index choices. PreExecuteOverride then
 * captures the selection mask and a scatter-region snapshot. ExecuteImageAccessor3dArray splits
 * the image and builds a selection plane. Execute2d passes the three planes to a
 * ColocalizationThreshold2d primitive and copies its two thresholds back.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using CyriTix;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Reflection;
    using Imaging.Primitives;
    using Graphics;

    /// <summary>
    /// This function calculates the Costes threshold for colocalized pixels.
    /// </summary>
    [Function( "ColocalizationThreshold", "Calculates the thresholds values with Costes method" )]
    public class ColocalizationThreshold : MultiDimensionalIPFunction
    {
        /// <summary>
        /// One list is shared by both index properties' metadata, so
        /// ColocHelper.SetDefaultIndexMetadata refills a single list that offers the choices for
        /// IndexHorizontal and IndexVertical.
        /// </summary>
        private readonly MetadataListItemCollection list;

        public ColocalizationThreshold()
        {
            list = new MetadataListItemCollection();
            Metadata.Add( new ImageProcessingFunctionPropertyMetadata( "IndexHorizontal", list ) );
            Metadata.Add( new ImageProcessingFunctionPropertyMetadata( "IndexVertical", list ) );
            Metadata.Add( new FunctionPropertyMetadata( "ThresholdHorizontal" ) );
            Metadata.Add( new FunctionPropertyMetadata( "ThresholdVertical" ) );

            Metadata["Dimension3rd"].DefaultValue = ThirdProcessingDimension.C;
            Metadata["Dimension3rd"].Text = "Colocalization Dimension";
            // Both thresholds start at zero and are replaced only when Execute2d has run.
            ThresholdVertical = ThresholdHorizontal = 0;
        }

        [FunctionProperty( FunctionPropertyCategories.PrimaryInputImage )]
        public IImage Input
        {
            get { return InputImages.GetItemSafe( 0 ); }
            set
            {
                // OnInputChanged runs only when SetItemSafe returns true; otherwise metadata and
                // indices are left untouched.
                if ( InputImages.SetItemSafe( 0, value ) )
                    OnInputChanged();
            }
        }

        [FunctionProperty]
        public Int32 IndexHorizontal { get; set; }

        [FunctionProperty]
        public Int32 IndexVertical { get; set; }

        public ScatterPlot.ScatterRegions ScatterRegion 
        {
            // Only a weak reference is held, so this returns null when nothing was assigned or the
            // referenced regions have been collected.
            get { return scatterRegion == null ? null : scatterRegion.Target as ScatterPlot.ScatterRegions; }
            set { scatterRegion = new WeakReference( value ); }
        }

        [FunctionProperty]
        public Int32 ThresholdHorizontal { get; private set; }

        [FunctionProperty]
        public Int32 ThresholdVertical { get; private set; }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // A new multi-channel input forces the channel dimension, so the two indices select
            // channels.
            if ( inputChanged && Input != null && Input.Bounds.IsMultiChannel ) //Auto select good Colocalization 3rd dimension
                Dimension3rd = ThirdProcessingDimension.C;

            // Indices reset to planes 0 and 1 whenever the dimension or the input changes, because
            // old values may not exist in the refilled list; lastDim3rd records the dimension so
            // the next change can be detected.
            if ( lastDim3rd != Dimension3rd || inputChanged )
            {
                ColocHelper.SetDefaultIndexMetadata( Input, Dimension3rd, Metadata, list );
                IndexHorizontal = 0;
                IndexVertical = 1;
                lastDim3rd = Dimension3rd;
            }

            // Cleared here so that a later UpdateMetadata call without a new input keeps the
            // current index choices.
            inputChanged = false;
        }

        public override bool SupportsInputPixelType( PixelType pixelType ) 
        {
            // A fresh primitive decides pixel type support, which keeps this answer the same as
            // the primitive that Execute2d runs.
            return new ColocalizationThreshold2d().SupportsInputPixelType( pixelType );
        }

        protected override void PreExecuteOverride()
        {
            selectionMask = ColocHelper.GetSelectionMask( Input as ImageDocument );
            TileMode = Image2dTileMode.Default;
            base.PreExecuteOverride();

            ColocHelper.CheckIndices( IndexHorizontal, IndexVertical, Input, ProcessingDimension, this );

            // Execute2d uses the copy taken at this point rather than the weakly held object.
            var region = ScatterRegion;
            scatterRegionSnapShot = region != null ? region.ShallowClone() : null;
        }

        protected override void ExecuteImageAccessor3dArray( ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray )
        {
            UseTiling = false;
            ImageAccessorCollection splitAccessors = inputImageAccessorArray[0].Split2d();
            var binfo = inputImageAccessorArray[0].Bounds;
            // Indices are clipped against 0 and the last split plane, Count - 1; for example, with
            // 3 planes an IndexVertical of 5 becomes 2.
            var idx = IpMath.Clip( IndexHorizontal, splitAccessors.Count - 1, 0 );
            var idy = IpMath.Clip( IndexVertical, splitAccessors.Count - 1, 0 );
            var oldDim = ProcessingDimension;
            // ProcessingDimension is cleared while the 2d work runs and is set back from oldDim
            // afterwards.
            ProcessingDimension = ImageDimension.None;
            using ( ImageDocument colocSelectDocument = new ImageDocument( PixelType.Gray8, new SubsetBounds( binfo.SizeX, binfo.SizeY ) ) )
            {
                using ( var selectAccessor = colocSelectDocument.CreateAccessor() )
                {
                    // Every pixel starts selected at 255, and MaskRegions uses selectionMask to
                    // derive the accessor that serves as the selection plane.
                    selectAccessor.Fill( 255f );

                    using ( var colocSelectAccessor = ColocHelper.MaskRegions( selectAccessor, selectionMask ) )
                    {
                        try
                        {
                            // On the fast path each plane is wrapped as an Image2d proxy of its
                            // first sub-block; any exception falls back to
                            // ExecuteImageAccessor2dArray with the same three inputs in the same
                            // order.
                            var imageHorizontal = Image2d.CreateProxy( splitAccessors[idx].GetSubBlocks()[0] );
                            var imageVertical = Image2d.CreateProxy( splitAccessors[idy].GetSubBlocks()[0] );
                            var imageSelection = Image2d.CreateProxy( colocSelectAccessor.GetSubBlocks()[0] );

                            Execute2d( new[] { imageHorizontal, imageVertical, imageSelection }, null, null );
                        }
                        catch
                        {
                            var inputHorizontal = splitAccessors[idx];
                            var inputVertical = splitAccessors[idy];
                            var imageSelection = colocSelectAccessor;

                            ExecuteImageAccessor2dArray( new[] { inputHorizontal, inputVertical, imageSelection }, null );
                        }
                        finally
                        {
                            // Swapping is enabled again on the two chosen planes, whichever path
                            // ran.
                            splitAccessors[idx].EnableSwap( true );
                            splitAccessors[idy].EnableSwap( true );
                        }
                    }
                }
            }

            ProcessingDimension = oldDim;
        }

        protected override void Execute2d( Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext )
        {
            // Each call gets a new primitive, which carries the current indices from GetPrimitive.
            ColocalizationThreshold2d colocalization2D = (ColocalizationThreshold2d)GetPrimitive();
            colocalization2D.ScatterRegions = scatterRegionSnapShot;
            colocalization2D.ExecuteSite = ExecuteSite;
            
            colocalization2D.Execute( inputs2d, outputs2d );

            // References are cleared after the run, and the two thresholds then become this
            // function's read-only results.
            colocalization2D.ExecuteSite = null;
            colocalization2D.ScatterRegions = null;
            ThresholdHorizontal = colocalization2D.ThresholdHorizontal;
            ThresholdVertical = colocalization2D.ThresholdVertical;
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            return new ColocalizationThreshold2d
            {
                IndexHorizontal = IndexHorizontal,
                IndexVertical   = IndexVertical
            };
        }

        protected virtual void OnInputChanged()
        {
            if(Input != null )
            {
                inputChanged = true;
                UpdateMetadata();
            }
        }

        #region private
        private WeakReference scatterRegion;
        private ScatterPlot.ScatterRegions scatterRegionSnapShot;
        private GraphicElementCollection selectionMask;
        private ThirdProcessingDimension lastDim3rd;
        private bool inputChanged;
        #endregion
    }
}
