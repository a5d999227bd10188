/*
 * Lets the user override the X, Y and Z scaling of a MultiDimensionalScaling function, either by
 * hand or by copying the scaling from another image file. For each axis the function's unit string
 * doubles as the override flag. A null unit means the original scaling is shown read-only in
 * micrometers; a unit string means the function's own scaling value is used. Setters write
 * straight into the function and then raise a change for every property, because override, unit
 * and value depend on each other. PickFileCommand opens a file, clones its scaling and replays it
 * through the same setters.
 */
using System.Globalization;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Reflection;

using ChangeScaling = Zenlelio.Micro.Processing.ChangeScaling;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// A ViewModel for a function that works on image acquisition multidimensional data.
    /// </summary>
    [DataContextEntry("ChangeScalingViewModel")]
    public class ChangeScalingViewModel : BatchableFunctionParametersViewModel<ChangeScaling>
    {
        /// <summary>
        /// The unit list entry whose value is "µm". It is set when an override is switched on and
        /// shown as the unit while no override is active.
        /// </summary>
        public readonly MetadataListItem DEFUNIT;

        public ChangeScalingViewModel(FunctionViewModel viewModel)
            : base(viewModel)
        {
            this.UnitsList = new DistanceUnitItem().AvailableUnitFormats;
            this.DEFUNIT = this.UnitsList.GetAtValue("µm");

            // Subscribes through WeakEventHandler.Wrap, passing the lambda that detaches the
            // wrapped handler from the event.
            viewModel.ChildViewModelUpdateRequested += WeakEventHandler.Wrap(
                new System.EventHandler(this.OnUpdateRequested),
                eh => viewModel.ChildViewModelUpdateRequested -= eh
            );
        }

        /// <summary>
        /// Without a given function view model, a batch function view model is created.
        /// </summary>
        public ChangeScalingViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }

        private void OnUpdateRequested(object sender, System.EventArgs e)
        {
            this.OnPropertyChanged(string.Empty);
        }

        public bool IsXScalingAvailable
        {
            get
            {
                // Available means the function holds an original scaling for that axis.
                return this.Function.XScalingOrig != null;
            }
        }

        public bool IsYScalingAvailable
        {
            get
            {
                return this.Function.YScalingOrig != null;
            }
        }

        public bool IsZScalingAvailable
        {
            get
            {
                return this.Function.ZScalingOrig != null;
            }
        }


        public bool OverrideXScaling
        {
            get
            {
                return this.Function.XUnit != null;
            }
            set
            {
                if (this.OverrideXScaling == value)
                {
                    return;
                }

                // Switching on sets the micrometer unit and switching off clears the unit. Either
                // way the value is seeded from the original, so an original of 0.5 µm starts the
                // override at 0.5.
                if (value)
                {
                    this.Function.XUnit = this.DEFUNIT.Value as string;
                }
                else
                {
                    this.Function.XUnit = null;
                }
                this.Function.XScaling = ToNDouble(this.Function.XScalingOrig);
                this.OnPropertyChanged(string.Empty);
            }
        }

        public double XScaling
        {
            get
            {
                // Without an override the original is shown, converted to micrometers.
                if (this.Function.XUnit == null)
                {
                    return ToNDouble(this.Function.XScalingOrig);
                }

                return this.Function.XScaling;
            }
            set
            {
                // Writes are dropped while no override is active, so the value is read-only until
                // the override is switched on.
                if (this.Function.XUnit != null)
                {
                    this.Function.XScaling = value;
                    RaiseAllPropertiesChanged();
                }
            }
        }

        private void RaiseAllPropertiesChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }

        public bool OverrideYScaling
        {
            get
            {
                return this.Function.YUnit != null;
            }
            set
            {
                if (this.OverrideYScaling == value)
                {
                    return;
                }

                if (value)
                {
                    this.Function.YUnit = this.DEFUNIT.Value as string;
                }
                else
                {
                    this.Function.YUnit = null;
                }
                this.Function.YScaling = ToNDouble(this.Function.YScalingOrig);
                RaiseAllPropertiesChanged();
            }
        }

        public double YScaling
        {
            get
            {
                if (this.Function.YUnit == null)
                {
                    return ToNDouble(this.Function.YScalingOrig);
                }

                return this.Function.YScaling;
            }
            set
            {
                if (this.Function.YUnit != null)
                {
                    this.Function.YScaling = value;
                    RaiseAllPropertiesChanged();
                }
            }
        }

        public bool OverrideZScaling
        {
            get
            {
                return this.Function.ZUnit != null;
            }
            set
            {
                if (this.OverrideZScaling == value)
                {
                    return;
                }

                if (value)
                {
                    this.Function.ZUnit = this.DEFUNIT.Value as string;
                }
                else
                {
                    this.Function.ZUnit = null;
                }
                this.Function.ZScaling = ToNDouble(this.Function.ZScalingOrig);
                RaiseAllPropertiesChanged();
            }
        }

        public double ZScaling
        {
            get
            {
                if (this.Function.ZUnit == null)
                {
                    return ToNDouble(this.Function.ZScalingOrig);
                }

                return this.Function.ZScaling;
            }
            set
            {
                if (this.Function.ZUnit != null)
                {
                    this.Function.ZScaling = value;
                    RaiseAllPropertiesChanged();
                }
            }
        }

        public MetadataListItemCollection UnitsList { get; set; }

        public MetadataListItem SelectedXUnit
        {
            get
            {
                // Without an override the default micrometer entry is shown.
                if (this.Function.XUnit == null)
                    return DEFUNIT;
                
                return UnitsList.GetAtValue(this.Function.XUnit);
            }

            set
            {
                // Setting a unit gives the axis a non-null unit, which also turns its override on.
                this.Function.XUnit = (string)value.Value;
                RaiseAllPropertiesChanged();
            }
        }

        public MetadataListItem SelectedYUnit
        {
            get
            {
                if (this.Function.YUnit == null)
                    return DEFUNIT;

                return UnitsList.GetAtValue(this.Function.YUnit);
            }

            set
            {
                this.Function.YUnit = (string)value.Value;
                RaiseAllPropertiesChanged();
            }
        }

        public MetadataListItem SelectedZUnit
        {
            get
            {
                if (this.Function.ZUnit == null)
                    return DEFUNIT;

                return UnitsList.GetAtValue(this.Function.ZUnit);
            }

            set
            {
                this.Function.ZUnit = (string)value.Value;
                RaiseAllPropertiesChanged();
            }
        }

        public void PickFileCommand()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();

            if (dlg.ShowDialog() == true)
            {
                var oldXUnit = this.Function.XUnit;
                var oldXScaling = this.Function.XScaling;
                var oldYUnit = this.Function.YUnit;
                var oldYScaling = this.Function.YScaling;
                var oldZUnit = this.Function.ZUnit;
                var oldZScaling = this.Function.ZScaling;
                try
                {
                    var filename = dlg.FileName;
                    Scaling scaling;
                    // The document is disposed at the end of the using block, so the scaling is
                    // cloned inside it. A file type that does not yield an ImageDocument returns
                    // without refreshing the bindings.
                    using (var tmpDoc = DocumentBase.CreateDocumentInstanceForFileType(filename) as ImageDocument)
                    {
                        if (tmpDoc == null)
                        {
                            return;
                        }
                        tmpDoc.Open(filename, true);
                        scaling = tmpDoc.Metadata.Scaling.Clone();
                    }
                    if (scaling != null)
                    {
                        // A file without an X scaling item switches the X override off and
                        // discards any hand-entered X value.
                        this.OverrideXScaling = scaling.Items.Contains("X");

                        // The file's value is formatted in its suggested unit, and that unit is
                        // selected before the number is set, so the stored number and unit match.
                        // Setting the override above already seeded the value; this overwrites it.
                        if (this.OverrideXScaling && this.IsXScalingAvailable)
                        {
                            var xUnit = scaling[ImageDimension.X];
                            var newXUnit = xUnit.GetFormattedValue(xUnit.SuggestedUnitFormat, null, CultureInfo.CurrentUICulture);
                            this.SelectedXUnit = UnitsList.GetAtValue(newXUnit.UnitText);
                            this.XScaling = newXUnit.Value;
                        }

                        // Y and Z follow the same steps as X.
                        this.OverrideYScaling = scaling.Items.Contains("Y");

                        if (this.OverrideYScaling && this.IsYScalingAvailable)
                        {
                            var yUnit = scaling[ImageDimension.Y];
                            var newYUnit = yUnit.GetFormattedValue(yUnit.SuggestedUnitFormat, null, CultureInfo.CurrentUICulture);
                            this.SelectedYUnit = UnitsList.GetAtValue(newYUnit.UnitText);
                            this.YScaling = newYUnit.Value;
                        }

                        this.OverrideZScaling = scaling.Items.Contains("Z");

                        if (this.OverrideZScaling && this.IsZScalingAvailable)
                        {
                            var zUnit = scaling[ImageDimension.Z];
                            var newZUnit = zUnit.GetFormattedValue(zUnit.SuggestedUnitFormat, null, CultureInfo.CurrentUICulture);
                            this.SelectedZUnit = UnitsList.GetAtValue(newZUnit.UnitText);
                            this.ZScaling = newZUnit.Value;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    this.Function.XUnit = oldXUnit;
                    this.Function.XScaling = oldXScaling;
                    this.Function.YUnit = oldYUnit;
                    this.Function.YScaling = oldYScaling;
                    this.Function.ZUnit = oldZUnit;
                    this.Function.ZScaling = oldZScaling;
                    Zenlelio.Micro.Controls.ExtendedMessageBox.Show(ex.Message);
                }

                // Any exception while opening or reading the file restores the previous scaling
                // and is reported. The bindings are refreshed either way.
                RaiseAllPropertiesChanged();
            }
        }

        private static double ToNDouble(UnitItem unitItem)
        {
            // Only distance units convert; a null or any other unit item gives 0.
            if (unitItem is DistanceUnitItem)
            {
                return ((DistanceUnitItem)unitItem).TotalMicrometers;
            }
            return 0;
        }
    }
}
