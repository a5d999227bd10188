/*
 * Supplies the editor view model for pixel-pick parameters and the factory that recognises them.
 * The factory accepts parameters of type PixelPositionInfo, Bgr48Pixel, Point or Point3D. It wraps
 * the three kinds other than PixelPositionInfo in an adapter property and builds the view model
 * around that adapter, so every later read and write of Value goes through the adapter. It then
 * sets the two visibility flags from the parameter's PickValueMetadata before it returns the view
 * model.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Media.Media3D;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;

    public class PixelParameterViewModel : SingleFunctionParameterViewModel
    {
        public PixelParameterViewModel(IFunctionProperty functionProperty)
            : base(functionProperty)
        {
        }

        /// <summary>
        /// Built from Name, so each parameter gets its own UI id; a parameter named Center yields
        /// "FuncProps_Center_PickGridUid".
        /// </summary>
        public string GridUid
        {
            get { return "FuncProps_" + Name + "_PickGridUid"; }
        }

        public string PickerUid
        {
            get { return "FuncProps_" + Name + "_PixelPosPickerUid"; }
        }

        /// <summary>
        /// Plain auto-properties with no change notification. In the shown code only the factory
        /// sets them, before the view model is handed out.
        /// </summary>
        public Visibility CoordinateVisibility { get; set; }

        public Visibility ValueVisibility { get; set; }

        public PixelPositionInfo PixelPositionInfo
        {
            // Casts the wrapped property's value directly, so a value of any other type makes this
            // getter throw InvalidCastException.
            get { return (PixelPositionInfo)Value; }
            set { Value = value; }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        /// <summary>
        /// Created on the first GetFactory call and shared afterwards; Lazy&lt;T&gt; in its default
        /// mode makes that first creation thread-safe.
        /// </summary>
        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [UsedImplicitly]
        private sealed class Factory : IFunctionPropertyViewModelFactory
        {
            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                PixelParameterViewModel viewModel = null;
                if (this.CanCreateViewModel(functionProperty))
                {
                    var core = ToPositionInfoProperty(functionProperty);
                    viewModel = new PixelParameterViewModel(core);
                    // Without PickValueMetadata the defaults show the coordinates and hide the
                    // pixel value.
                    if (core.Metadata.ValueMetadata is PickValueMetadata metaData)
                    {
                        viewModel.CoordinateVisibility = metaData.ShowCoordinates ? Visibility.Visible : Visibility.Collapsed;
                        viewModel.ValueVisibility = metaData.ShowValue ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        viewModel.CoordinateVisibility = Visibility.Visible;
                        viewModel.ValueVisibility = Visibility.Collapsed;
                    }
                }

                return viewModel;
            }

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                var canCreate = functionProperty.IsParameter();
                // Non-parameters and every other property type are rejected, and
                // TryCreateViewModel then returns null.
                canCreate = canCreate && (functionProperty.PropertyType == typeof(PixelPositionInfo) || functionProperty.PropertyType == typeof(Bgr48Pixel) || functionProperty.PropertyType == typeof(Point) || functionProperty.PropertyType == typeof(Point3D));
                return canCreate;
            }

            private static IFunctionProperty ToPositionInfoProperty(IFunctionProperty functionProperty)
            {
                if (functionProperty.PropertyType == typeof(Point))
                {
                    return new PointPropertyAdapter(functionProperty);
                }

                if (functionProperty.PropertyType == typeof(Point3D))
                {
                    return new Point3dPropertyAdapter(functionProperty);
                }

                // PixelPositionInfo properties fall through here and are used unwrapped.
                return functionProperty.PropertyType == typeof(Bgr48Pixel) ? new Bgr48PixelPropertyAdapter(functionProperty) : functionProperty;
            }
        }
    }
}
