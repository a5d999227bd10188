/*
 * Adds a selectable third processing dimension to an image processing function and keeps that
 * choice and its parameters in step with the first input's bounds. UpdateMetadata reads the bounds
 * and, after they change or after loading, rebuilds the list of selectable dimensions through
 * SetDimension3rd. It then renames and shows or hides every parameter registered with
 * MetadataAdd3rd. Before each run, PreExecuteOverride turns the choice into ProcessingDimension,
 * using None unless the image really extends along that dimension. Pixel type support and borders
 * come from the primitive returned by GetPrimitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Special baseclass for image processing functions that support the 3rd processing dimension. 
    /// <para/>
    /// - Manages inputproperty "Dimension3rd"
    /// - Simplifies the creation and handling of multidimensional properties <see cref="MetadataAdd3rd(string, IValueMetaData, object, ShowAllMode, bool)"/>.
    /// </summary>
    public abstract class MultiDimensionalIPFunction : ImageProcessingFunction, IPrimitiveFunction, IDynamicMetadata
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        protected MultiDimensionalIPFunction()
        {
            // Makes UpdateMetadata copy the first input's bounds into MonitoredBounds on each
            // call. Subclasses that set this to false must supply MonitoredBounds themselves.
            MonitorsInputBounds = true;

            // The selector stays hidden until SetDimension3rd finds bounds with more than two
            // dimensions.
            dim3rdPropertyMetadata.Visibility = Visibility.Collapsed;
            MetadataListItemCollection valueMetadata = (MetadataListItemCollection)dim3rdPropertyMetadata.ValueMetadata;
            // The None entry is labelled "Slices": with no third dimension chosen, the function
            // processes each plane on its own.
            valueMetadata.Add(new MetadataListItem(ThirdProcessingDimension.None, "@ProcessingDimension_Slices|Slices"));
            this.Metadata.Add(dim3rdPropertyMetadata);

            dim3rdPropertyMetadata.Text = Localizer.Instance.GetString("ProcessingDimension_Dimension3rd", "Dimension3rd");
            // Because showing this property when no multidimensional data is visible doesn't make sense.
            dim3rdPropertyMetadata.ShowAll = ShowAllMode.ShowInAdvMode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defines on which 3rd dimension processing will be performed
        /// </summary>
        [FunctionProperty]
        public ThirdProcessingDimension Dimension3rd
        {
            get
            {
                return dimension3rd;
            }

            set
            {
                // Only real changes count, so assigning the current value leaves previousDim and
                // allowDim3rdSetting untouched.
                if (value != dimension3rd)
                {
                    // After any change previousDim holds a non-None value. It is the old value
                    // when switching to None, and the new value otherwise.
                    if (value == ThirdProcessingDimension.None &&
                        dimension3rd != ThirdProcessingDimension.None)
                    {
                        previousDim = dimension3rd;
                    }
                    else
                    {
                        previousDim = value;
                    }

                    // Any explicit choice, whether from the user, a load or SetDimension3rd,
                    // blocks the automatic list rebuild until MonitoredBounds changes again.
                    allowDim3rdSetting = false;
                    dimension3rd = value;
                }
            }
        }

        /// <summary>
        /// Gets the ImageDimension matching the Dimension3rd property.
        /// </summary>
        protected ImageDimension UsedImageDimension
        {
            get
            {
                switch (Dimension3rd)
                {
                    case ThirdProcessingDimension.None: return ImageDimension.None;
                    case ThirdProcessingDimension.C: return ImageDimension.C;
                    case ThirdProcessingDimension.Z: return ImageDimension.Z;
                    case ThirdProcessingDimension.T: return ImageDimension.T;
                    case ThirdProcessingDimension.H: return ImageDimension.H;
                    case ThirdProcessingDimension.R: return ImageDimension.R;
                    case ThirdProcessingDimension.I: return ImageDimension.I;
                    case ThirdProcessingDimension.V: return ImageDimension.V;
                }

                // Returned only for an enum value that none of the cases covers.
                return (ImageDimension)(-1);
            }
        }

        /// <summary>
        /// Gets whether processing runs along a 3rd dimension.
        /// </summary>
        protected bool IsMultiDimensional
        {
            get
            {
                // Reads ProcessingDimension, which PreExecuteOverride sets before each run from
                // Dimension3rd and the actual bounds.
                return ProcessingDimension != ImageDimension.None;
            }
        }

        /// <summary>
        /// Bounds backing field
        /// </summary>
        protected SubsetBounds MonitoredBounds
        {
            get
            {
                return currentBounds;
            }

            set
            {
                if (!ReferenceEquals(value, currentBounds))
                {
                    // A rebuild is allowed when either side is null or the new bounds do not match
                    // the old ones. Assigning matching bounds as a new object does not re-enable
                    // it, so the user's choice survives.
                    allowDim3rdSetting = value == null || currentBounds == null || !value.Matches(currentBounds);
                    currentBounds = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets whether this function monitors input image bounds.
        /// </summary>
        protected bool MonitorsInputBounds { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Implementation that manages the 3rd Dimension property.
        /// When overriding this in a subclass, make sure to call base.UpdateMetadata.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            if (MonitorsInputBounds)
            {
                IImage firstInput = InputImages.FirstOrDefault();
                // The bounds are cloned, so the Matches comparison in MonitoredBounds runs against
                // a snapshot rather than the input's live object.
                MonitoredBounds = firstInput == null ? null : firstInput.Bounds.Clone();
            }

            var bnds = MonitoredBounds;

            // A rebuild needs a pending change and bounds that are valid in X and Y. The flag is
            // cleared first, so the rebuild happens at most once per change.
            if (allowDim3rdSetting && bnds != null && bnds.ValidX && bnds.ValidY)
            {
                allowDim3rdSetting = false;

                // The first selection after loading builds the list but keeps the loaded choice,
                // where the new list offers it.
                ThirdProcessingDimension loadedDim3rd = Dimension3rd;
                SetDimension3rd();
                // Example: after loading C, with new bounds Z=5, C=3, T=1, the list becomes None,
                // C, Z and the default is Z. C is offered, so it is restored. A loaded T would not
                // be offered, so Z would stay.
                if (keepLoadedDim3rd && ((MetadataListItemCollection)dim3rdPropertyMetadata.ValueMetadata).Any(i => loadedDim3rd.Equals(i.Value)))
                {
                    Dimension3rd = loadedDim3rd;
                }
            }

            // The loaded choice is protected only until the first valid bounds arrive, even if no
            // rebuild ran on that call.
            if (bnds != null && bnds.ValidX && bnds.ValidY)
            {
                keepLoadedDim3rd = false;
            }

            // Runs on every call, so parameter names and visibility follow the current
            // Dimension3rd even when the list was not rebuilt.
            SetNameAndVisibilityOfDimension3rdProperties();
        }

        /// <summary>
        /// Creates and adds a <see cref="FunctionPropertyMetadata"/> with the given base key.
        /// In this method is only the metadata added with the given information.
        /// The visibility of this metadata is set when the 3rd dimension is updated.
        /// Additionally this method saves the <paramref name="baseKey"/> in a list, which can be used for
        /// renaming and showing / hiding of all additional parameters.
        /// </summary>
        public void MetadataAdd3rd(string baseKey, IValueMetaData valueMetadata, object defaultValue, bool isMultiChannelParameter)
        {
            // Only RangeMetadata and MetadataListItem are handled. Any other metadata type adds
            // nothing and records no key.
            if (isMultiChannelParameter == false)
            {
                RangeMetadata meta = valueMetadata as RangeMetadata;
                if (meta != null)
                {
                    // Stores the Clone() result rather than the passed instance. The parameter
                    // starts collapsed until a dimension is chosen.
                    this.Metadata.Add(new FunctionPropertyMetadata(baseKey, meta.Clone()));
                    this.Metadata[baseKey].Visibility = Visibility.Collapsed;
                    this.baseKeys.Add(baseKey);
                    return;
                }

                MetadataListItem listItem = valueMetadata as MetadataListItem;
                if (listItem != null)
                {
                    this.Metadata.Add(new FunctionPropertyMetadata(baseKey, listItem.Clone()));
                    this.Metadata[baseKey].Visibility = Visibility.Collapsed;
                    this.baseKeys.Add(baseKey);
                    return;
                }
            }
            else
            {
                RangeMetadata meta = valueMetadata as RangeMetadata;
                if (meta != null)
                {
                    // Multichannel parameters get an ImageProcessingFunctionPropertyMetadata
                    // carrying the default value, and are created with ShowAlways.
                    this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(baseKey, (IValueMetaData)meta.Clone(), defaultValue, ShowAllMode.ShowAlways));
                    this.Metadata[baseKey].Visibility = Visibility.Collapsed;
                    this.baseKeys.Add(baseKey);
                    return;
                }

                MetadataListItem listItem = valueMetadata as MetadataListItem;
                if (listItem != null)
                {
                    this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(baseKey, (IValueMetaData)listItem.Clone(), defaultValue, ShowAllMode.ShowAlways));
                    this.Metadata[baseKey].Visibility = Visibility.Collapsed;
                    this.baseKeys.Add(baseKey);
                    return;
                }
            }
        }

        /// <summary>
        /// Creates and adds a <see cref="FunctionPropertyMetadata"/> with the given base key.
        /// In this method is only the metadata added with the given information.
        /// The visibility of this metadata is set when the 3rd dimension is updated.
        /// Additionally this method saves the <paramref name="baseKey"/> in a list, which can be used for
        /// renaming and showing / hiding of all additional parameters.
        /// </summary>
        public void MetadataAdd3rd(string baseKey, IValueMetaData valueMetadata, object defaultValue, ShowAllMode showMode = ShowAllMode.ShowAlways, bool isMultiChannelParameter = false)
        {
            MetadataAdd3rd(baseKey, valueMetadata, defaultValue, isMultiChannelParameter);
            // Overrides whatever ShowAll the four-argument overload set, including ShowAlways on
            // multichannel parameters.
            this.Metadata[baseKey].ShowAll = showMode;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Gets the primitive that performs the processing.
        /// </summary>
        protected abstract ImageProcessingPrimitive GetPrimitive();

        ImageProcessingPrimitive IPrimitiveFunction.GetPrimitive()
        {
            return GetPrimitive();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // The primitive is fetched again on every call, so support follows whatever
            // GetPrimitive returns at that moment.
            return GetPrimitive().SupportsInputPixelType(pixelType);
        }

        protected override void PreExecuteOverride()
        {
            SubsetBounds bounds = new SubsetBounds();

            // Uses the first input's bounds, falls back to the first output, and otherwise uses a
            // newly constructed SubsetBounds.
            if (InputImages.Count > 0 && InputImages[0] != null)
            {
                bounds = GetObjectAsImageAccessor(this.InputImages[0]).Bounds;
            }
            else if (this.OutputImages.Count > 0 && OutputImages[0] != null)
            {
                bounds = GetObjectAsImageAccessor(this.OutputImages[0]).Bounds;
            }

            // Example: Dimension3rd is Z but the image has Z size 1, so ProcessingDimension
            // becomes None and the planes are processed one by one. With Z size 8, processing runs
            // along Z.
            if (bounds.Dimensionality > 2 && bounds.GetSize(this.UsedImageDimension) > 1)
            {
                if (dimension3rd == ThirdProcessingDimension.Z)
                {
                    this.ProcessingDimension = ImageDimension.Z;
                }
                else if (dimension3rd == ThirdProcessingDimension.C)
                {
                    this.ProcessingDimension = ImageDimension.C;
                }
                else if (dimension3rd == ThirdProcessingDimension.T)
                {
                    this.ProcessingDimension = ImageDimension.T;
                }
                else if (dimension3rd == ThirdProcessingDimension.H)
                {
                    this.ProcessingDimension = ImageDimension.H;
                }
                else if (dimension3rd == ThirdProcessingDimension.R)
                {
                    this.ProcessingDimension = ImageDimension.R;
                }
                else if (dimension3rd == ThirdProcessingDimension.V)
                {
                    this.ProcessingDimension = ImageDimension.V;
                }
                else if (dimension3rd == ThirdProcessingDimension.I)
                {
                    this.ProcessingDimension = ImageDimension.I;
                }
                else
                {
                    this.ProcessingDimension = ImageDimension.None;
                }
            }
            else
            {
                // Two-dimensional images never get a processing dimension, whatever is selected.
                this.ProcessingDimension = ImageDimension.None;
            }

            // Runs after ProcessingDimension is set, so the base preparation sees the final value.
            base.PreExecuteOverride();
        }

        /// <returns><see cref="Image2dBorder"/></returns>
        protected override Image2dBorder GetBorder2d()
        {
            return GetPrimitive().GetBorder2d();
        }

        /// <returns><see cref="Image3dBorder"/></returns>
        protected override Image3dBorder GetBorder3d()
        {
            return GetPrimitive().GetBorder3d();
        }

        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // The value just loaded must not be replaced by the next automatic rebuild.
            this.allowDim3rdSetting = false;
            // Lets the first rebuild after loading bring back the loaded choice if the new list
            // offers it.
            this.keepLoadedDim3rd = true;
        }

        protected virtual void SetDimension3rd()
        {
            // Reads the field directly. If no bounds are known, the list, its visibility and the
            // default value are all left unchanged.
            SubsetBounds currentBnds = currentBounds;

            if (currentBnds != null)
            {
                if (currentBnds.Dimensionality > 2)
                {
                    MetadataListItemCollection dimList = dim3rdPropertyMetadata.ValueMetadata as MetadataListItemCollection;

                    // Resets the list to just None, and also sets Dimension3rd to None.
                    this.ClearListWithoutDestroyingBinding(dimList);

                    // Build list of all additional Image Dimensions.
                    foreach (ImageDimensionRange imgDimRange in currentBnds)
                    {
                        // Only dimensions the bounds contain and that have more than one element
                        // become choices. They are added in the bounds' enumeration order.
                        if (imgDimRange != null && currentBnds.Contains(imgDimRange.Dimension) && imgDimRange.Size > 1)
                        {
                            switch (imgDimRange.Dimension)
                            {
                                case ImageDimension.C:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.C, "C"));
                                    break;

                                case ImageDimension.H:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.H, "H"));
                                    break;

                                case ImageDimension.I:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.I, "I"));
                                    break;

                                case ImageDimension.Z:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.Z, "Z"));
                                    break;

                                case ImageDimension.T:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.T, "T"));
                                    break;

                                case ImageDimension.R:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.R, "R"));
                                    break;

                                case ImageDimension.V:
                                    dimList.Add(new MetadataListItem(ThirdProcessingDimension.V, "V"));
                                    break;
                            }
                        }
                    }

                    dim3rdPropertyMetadata.Visibility = Visibility.Visible;

                    // Z is preferred as the default whenever it has more than one element.
                    // Otherwise None (slices) is selected even if other dimensions were listed.
                    if (currentBnds.SizeZ > 1)
                    {
                        this.Dimension3rd = ThirdProcessingDimension.Z;
                    }
                    else
                    {
                        this.Dimension3rd = ThirdProcessingDimension.None;
                    }
                }
                else
                {
                    // Bounds of two or fewer dimensions leave only None, with the selector hidden.
                    MetadataListItemCollection dimList = dim3rdPropertyMetadata.ValueMetadata as MetadataListItemCollection;

                    this.ClearListWithoutDestroyingBinding(dimList);

                    dim3rdPropertyMetadata.Visibility = Visibility.Collapsed;

                    this.Dimension3rd = ThirdProcessingDimension.None;
                }

                // The rebuilt selection becomes the default value of the selector.
                dim3rdPropertyMetadata.DefaultValue = Dimension3rd;
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// The selector's list object is created once and only edited afterwards, never replaced,
        /// which keeps existing bindings to it working.
        /// </summary>
        private readonly FunctionPropertyMetadata dim3rdPropertyMetadata = new FunctionPropertyMetadata("Dimension3rd", new MetadataListItemCollection());
        /// <summary>
        /// Keys registered through MetadataAdd3rd, renamed and shown or hidden by
        /// SetNameAndVisibilityOfDimension3rdProperties.
        /// </summary>
        private List<string> baseKeys = new List<string>();
        private ThirdProcessingDimension dimension3rd;
        private ThirdProcessingDimension previousDim;
        private SubsetBounds currentBounds;
        /// <summary>
        /// Set by MonitoredBounds when the bounds change, and cleared by a rebuild or by any change
        /// to Dimension3rd.
        /// </summary>
        private bool allowDim3rdSetting;
        /// <summary>
        /// True from LoadFromXmlCore until UpdateMetadata first sees bounds that are valid in X and
        /// Y.
        /// </summary>
        private bool keepLoadedDim3rd;

        private static string LocalizePropertyText(string basekeyname, char dimChar)
        {
            // Example: basekeyname "Radius" with 'Z' looks up "FunctionProperty_RadiusZ" and falls
            // back to "RadiusZ".
            return Localizer.Instance.GetString("FunctionProperty_" + basekeyname + dimChar, basekeyname + dimChar);
        }

        /// <summary>
        /// Removes all items from the list except None without replacing the list, so that existing bindings stay intact.
        /// </summary>
        /// <param name="dimList">The list of selectable dimensions.</param>
        private void ClearListWithoutDestroyingBinding(MetadataListItemCollection dimList)
        {
            bool found = false;
            for (int i = 0; i < dimList.Count; i++)
            {
                // Values are compared through ToString, so an entry matches however its None value
                // is stored.
                if (dimList[i].Value.ToString() == ThirdProcessingDimension.None.ToString())
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                dimList.Add(new MetadataListItem(ThirdProcessingDimension.None, "@ProcessingDimension_Slices|Slices"));
            }

            // Selects None before removing items, so the selected value is one that survives the
            // removal.
            this.Dimension3rd = ThirdProcessingDimension.None;

            // Iterates backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = dimList.Count - 1; i >= 0; i--)
            {
                if (dimList[i].Value.ToString() != ThirdProcessingDimension.None.ToString())
                {
                    dimList.RemoveAt(i);
                }
            }
        }

        private void SetNameAndVisibilityOfDimension3rdProperties()
        {
            // localize name and set visibility:
            foreach (var item in baseKeys)
            {
                // Example: key "Radius3rd" becomes "Radius" before the dimension letter is added.
                // Keys without the suffix are used as they are.
                string temp = item;
                // remove "3rd" from name
                if (item.EndsWith("3rd")) { temp = item.Remove(item.Length - 3); }

                switch (this.Dimension3rd)
                {
                    case ThirdProcessingDimension.Z:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'Z');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.C:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'C');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.T:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'T');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.H:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'H');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.R:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'R');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.V:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'V');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    case ThirdProcessingDimension.I:
                        this.Metadata[item].Text = LocalizePropertyText(temp, 'I');
                        this.Metadata[item].Visibility = Visibility.Visible;
                        break;
                    // None hides every registered parameter and leaves its text as it was.
                    default:
                        this.Metadata[item].Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        #endregion
    }
}
