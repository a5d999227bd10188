/*
 * StitchingViewModel's constructor taking a FunctionViewModel (absent from the first commit; the
 * parameterless one chains to it), written from the readonly fields it must set and the handlers
 * that read them, after the pattern of the other function view models (ImageCalculatorViewModel):
 * the function view model keeps its function when that is a Stitching, otherwise it gets this view
 * model's own; the panel observes the function (OnObservedObjectPropertyChanged handles its
 * changes), takes the shading option and the three mode flags from it and, when the function has an
 * input already, builds its dimension entries for it (as the "Input" change does).
 */
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public partial class StitchingViewModel
    {
        /// <summary>
        /// The off-principal-plane entries, one per dimension.
        /// </summary>
        private sealed class SelectableDimensionCollection : ObservableKeyedCollection<ImageDimension, SelectableDimension>
        {
            protected override ImageDimension GetKeyForItem(SelectableDimension item)
            {
                return item.ImageDimension;
            }
        }

        public StitchingViewModel(FunctionViewModel functionViewModel)
        {
            this.functionViewModel = functionViewModel;
            this.stitchingFunction = new Stitching();
            functionViewModel.Function = Function;
            this.functionProxy = new FunctionProxy(functionViewModel);
            this.shadingOptionsListItemCollection = MetadataListItemCollection.ForEnum(typeof(ShadingOptions), "Stitching");
            this.selectImageDimensionCollection = new ImageDimensionViewCollection();
            this.stitchIndividuallyDimensions = new SelectableDimensionCollection();

            this.shadingOption = Function.ShadingCorrectionIsAutomatic ? ShadingOptions.AutomaticShading : ShadingOptions.ReferenceShading;
            UpdateFusionShadeInplaceFromStitchingMode();
            StartListening(Function);
            if (Image != null)
            {
                UpdatesOnNewImage();
            }
        }
    }
}
