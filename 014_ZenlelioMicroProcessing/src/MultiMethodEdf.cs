/*
 * Offers extended depth of focus through four interchangeable implementations: wavelet content
 * fusion, max-contrast and max-variance EDF, and a maximum-intensity Z projection. The
 * FusionMethod enum value is the index of the selected method in the methods array. Input and
 * Output setters fan out to all four methods. Execution starts the selected method asynchronously
 * in PreExecuteOverride and waits for it in ExecuteCore. Exposed properties combine this
 * function's own properties with those of the selected method. Persistence stores the FusionMethod
 * and one child section per method.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Imaging;

    using Reflection;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Utilities;

    using FusionMethod_ = ExtendedFocusMethod;

    [Function("ExtendedFocus")]
    [ImageProcessing(
        1,
        1,
        AffectedImageParts.Pixels,
        RequiredImageDimensions = Dimensions.X | Dimensions.Y | Dimensions.I | Dimensions.Z | Dimensions.M | Dimensions.T | Dimensions.C)]
    public sealed partial class MultiMethodEdf : FunctionBase, IExposeFunctionProperties, IDynamicMetadata, IBatchableFunction, IXPersistable
    {
        /// <summary>
        /// The array order (wavelets, maxContrast, maximumProjection, maxVariance, stackAlignment) must match the
        /// enum values. Reordering it changes which method each value selects and which XML section
        /// each method reads and writes.
        /// </summary>
        private readonly FunctionBase[] methods;
        /// <summary>
        /// These field initializers run before the constructor body, so the constructor can place
        /// all four instances into the methods array.
        /// </summary>
        private readonly ExtendedDepthOfFocus maxContrast = CreateMaxContrastMethod();
        private readonly ExtendedDepthOfFocus maxVariance = CreateMaxVarianceMethod();
        private readonly OrthoView maximumProjection = CreateMaximumProjectionMethod();
        private readonly ContentFusion wavelets = CreateWaveletsMethod();
        private readonly ExtendedDepthOfFocus stackAlignment = CreateStackAlignmentMethod();

        private FunctionBase selectedMethod;

        public MultiMethodEdf()
        {
            this.methods = new FunctionBase[] { this.wavelets, this.maxContrast, this.maximumProjection, this.maxVariance, this.stackAlignment };

            // Assigning through the property raises FunctionPropertiesChanged. No handler can be
            // attached yet at this point.
            SelectedMethod = this.wavelets;

            // The metadata default is read back from FusionMethod after the selection, so it is
            // the index of wavelets, which is 0.
            this.Metadata[nameof(FusionMethod)] = new FunctionPropertyMetadata(nameof(FusionMethod), MetadataListItemCollection.ForEnum(typeof(FusionMethod_)), FusionMethod, ShowAllMode.NotNecessary);
        }

        public event EventHandler FunctionPropertiesChanged;

        [FunctionProperty]
        public FusionMethod_ FusionMethod
        {
            get
            {
                // The enum value is the position of the selected method in the array. For example,
                // selecting maximumProjection gives 2.
                return (FusionMethod_)Array.IndexOf(this.methods, SelectedMethod);
            }
            set
            {
                int index = (int)value;
                // The value is checked against the array length rather than against defined enum
                // names. For example, 4 or -1 throws.
                if (index < 0 || index >= this.methods.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $"Unknown ExtendedFocusMethod {value}");
                }

                SelectedMethod = this.methods[(int)value];
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ImageDocument Input
        {
            get
            {
                // Only maxContrast is read, which relies on the setter having given all four
                // methods the same document. Output is handled the same way.
                return this.maxContrast.Input;
            }
            set
            {
                this.wavelets.Input = value;
                this.maximumProjection.Input = value;
                this.maxContrast.Input = value;
                this.maxVariance.Input = value;
                this.stackAlignment.Input = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ImageDocument Output
        {
            get
            {
                return this.maxContrast.Output;
            }
            set
            {
                this.wavelets.Output = value;
                this.maximumProjection.Output = value;
                this.maxContrast.Output = value;
                this.maxVariance.Output = value;
                this.stackAlignment.Output = value;
            }
        }

        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }
        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }

        private FunctionBase SelectedMethod
        {
            get
            {
                return this.selectedMethod;
            }
            // The change event fires on every assignment, including when the same method is
            // assigned again.
            set
            {
                this.selectedMethod = value;
                RaiseFunctionPropertiesChanged();
            }
        }

        public IList<IFunctionProperty> GetFunctionProperties()
        {
            var result = FunctionProperty.Extract(this);
            // Properties are wrapped from the currently selected method only, so the result
            // changes with FusionMethod.
            var additionalProperties = new GeneralizedFunction(this.selectedMethod).FunctionProperties;

            // The wrapper's own properties are kept first. A property of the selected method with
            // the same name, such as Input, is skipped.
            AddRange(result, additionalProperties);

            return result;
        }

        public override ProgressInfo GetProgressInfo()
        {
            return this.SelectedMethod.GetProgressInfo();
        }

        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            // The only issue ever reported is a null Input.
            var consistency = new Micro.Processing.BatchProcessing.ConsistencyInfoGeneral();
            if (Input == null)
            {
                consistency.Issues.Add(new Micro.Processing.BatchProcessing.Issue("Input is null", "Can't work"));
            }
            return consistency;
        }

        bool IBatchableFunction.MergeAndApplyParameters(IXStorage storage)
        {
            // The full stored state is loaded, and the method always reports success; a load
            // failure throws instead.
            LoadFromXml(storage);
            return true;
        }

        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            // Single throws unless exactly one property is named FusionMethod. Each method then
            // reads from the child element named after its enum value, for example "Wavelets" for
            // index 0.
            FunctionProperty.Extract(this).Single(p => p.Name == nameof(FusionMethod)).LoadFromXmlChild(st);

            foreach (FusionMethod_ method in Enum.GetValues(typeof(FusionMethod_)))
            {
                IXStorage section = st.OpenElement(method.ToString());
                var methodFunc = this.methods[(int)method];
                new PersistableFunction(methodFunc).LoadFromXml(section);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            // The saved layout mirrors LoadFromXml, so both must stay in step with the enum and
            // the array order.
            FunctionProperty.Extract(this).Single(p => p.Name == nameof(FusionMethod)).SaveToXmlChild(st);

            foreach (FusionMethod_ method in Enum.GetValues(typeof(FusionMethod_)))
            {
                IXStorage section = st.OpenElement(method.ToString());
                var methodFunc = this.methods[(int)method];
                new PersistableFunction(methodFunc).SaveToXml(section);
            }
        }

        void IDynamicMetadata.UpdateMetadata()
        {
            // Only the methods that implement IDynamicMetadata are updated.
            foreach (var dynamic in this.methods.OfType<IDynamicMetadata>())
            {
                dynamic.UpdateMetadata();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // All four methods are owned by this instance and are disposed with it, not only
                // the selected one.
                this.methods.DisposeAll();
            }

            base.Dispose(disposing);
        }

        protected override void PreExecuteOverride()
        {
            // A null Input throws here. The projection's Size is set to the full z extent, so it
            // projects the whole stack; for example, 40 planes gives Size 40.
            var zSize = this.Input.Bounds.SizeZ;

            this.maximumProjection.Size = zSize;

            // The selected method only starts here, and ExecuteCore must then wait for it.
            this.SelectedMethod.ExecuteAsync();
        }

        protected override void ExecuteCore()
        {
            WaitForCompletion(this.selectedMethod);

            // The method's error is copied only when this function has no error of its own, so an
            // earlier error is never overwritten.
            if (this.selectedMethod.LastError != null && LastError == null)
            {
                LastError = this.selectedMethod.LastError;
            }
        }

        private static void AddRange(IList<IFunctionProperty> result, IEnumerable<IFunctionProperty> functionProperties)
        {
            // The names are snapshotted before anything is added. As a result, duplicate names
            // inside functionProperties itself are not filtered against each other.
            var names = result.Select(fp => fp.Name).ToArray();
            var props = functionProperties.Where(fp => !names.Contains(fp.Name));

            // When the list is a concrete List, AddRange is used; otherwise items are added one at
            // a time.
            var list = result as List<IFunctionProperty>;
            if (list != null)
            {
                list.AddRange(props);
            }
            else
            {
                foreach (var fp in props)
                {
                    result.Add(fp);
                }
            }
        }

        private static ExtendedDepthOfFocus CreateMaxVarianceMethod()
        {
            // Variance merit uses a length scale of 3, smoothing of 5 and a reconstruction factor
            // of 0.05. The contrast method below uses 7, 11 and 0.15.
            var method = new ExtendedDepthOfFocus
            {
                IsJobmanagerVisible = false,
                FusionMethod = ExtendedDepthOfFocus.MeritMethod.Variance
            };

            // The FusionMethod metadata is replaced with a version that has no item list, defaults
            // to Variance and is always visible.
            method.Metadata[nameof(method.FusionMethod)] = new FunctionPropertyMetadata(nameof(method.FusionMethod), null, ExtendedDepthOfFocus.MeritMethod.Variance, ShowAllMode.ShowAlways);

            method.EDFLengthScale = 3;
            method.EDFSmoothing = 5;
            method.EDFReconstructionFactor = 0.05;

            return method;
        }

        private static ExtendedDepthOfFocus CreateMaxContrastMethod()
        {
            var method = new ExtendedDepthOfFocus
            {
                IsJobmanagerVisible = false,
                FusionMethod = ExtendedDepthOfFocus.MeritMethod.Contrast
            };

            method.Metadata[nameof(method.FusionMethod)] = new FunctionPropertyMetadata(nameof(method.FusionMethod), null, ExtendedDepthOfFocus.MeritMethod.Contrast, ShowAllMode.ShowAlways);

            method.EDFLengthScale = 7;
            method.EDFSmoothing = 11;
            method.EDFReconstructionFactor = 0.15;

            return method;
        }

        private static OrthoView CreateMaximumProjectionMethod()
        {
            var method = new OrthoView
            {
                Method = ProjectionMethod.Maximum,
                ViewDirection = ViewDirection.Frontal,
                IsJobmanagerVisible = false
            };

            // All projection settings are hidden because the wrapper fixes the method and
            // direction, and PreExecuteOverride sets Size.
            method.Metadata[nameof(method.Method)].Visibility = System.Windows.Visibility.Collapsed;
            method.Metadata[nameof(method.ViewDirection)].Visibility = System.Windows.Visibility.Collapsed;
            method.Metadata[nameof(method.Size)].Visibility = System.Windows.Visibility.Collapsed;
            method.Metadata[nameof(method.Start)].Visibility = System.Windows.Visibility.Collapsed;
            method.Metadata[nameof(method.Isotropic)].Visibility = System.Windows.Visibility.Collapsed;

            return method;
        }

        private static ContentFusion CreateWaveletsMethod()
        {
            var method = new ContentFusion
            {
                FusionMethod = TopoMapAlgorithm.Wavelets,
                Dimension3rd = ThirdProcessingDimension.Z,
                IsJobmanagerVisible = false
            };

            // The wavelet method fuses along Z, its alignment option reads as z-stack alignment,
            // and its fusion choice is hidden.
            method.Metadata[nameof(method.Dimension3rd)].ShowAll = ShowAllMode.ShowAlways;
            method.Metadata[nameof(method.StackAlignment)].Text = Localizer.Instance.GetString("EDF_ZStackAlignment", "Z-Stack alignment");

            method.Metadata[nameof(method.FusionMethod)].Visibility = System.Windows.Visibility.Collapsed;

            return method;
        }

        private void RaiseFunctionPropertiesChanged()
        {
            // The delegate is copied into a local so that an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            var ev = this.FunctionPropertiesChanged;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        private void WaitForCompletion(IGetJobHandles sub)
        {
            // WaitAny returns as soon as either the sub-method completes or this function's cancel
            // handle is signalled.
            var parentH = ((IGetJobHandles)this).GetCancelHandle();
            var subH = sub.GetIsCompleteHandle();

            var handles = new System.Threading.WaitHandle[] { subH, parentH };
            System.Threading.WaitHandle.WaitAny(handles);
            // A zero-timeout check tells whether cancellation caused the wake-up. If so, the
            // selected method is cancelled. This method then waits on the completion handle until
            // the cancelled method has finished.
            if (parentH.WaitOne(0))
            {
                this.selectedMethod.Cancel();
                subH.WaitOne();
            }
        }
    }
}
