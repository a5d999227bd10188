/*
 * Fuses a Z stack of focus planes into one image as a processing filter. EdfFilter reads its
 * fusion method and channel handling from XML and picks a concrete EdfBase transform for that
 * method. In PrepareStartCore it decides whether fusion is needed at all: when the expected bounds
 * have no valid Z or only one plane, every item is delivered downstream unchanged. Each EdfBase
 * subclass only builds the core imaging function for an input and output document: content fusion,
 * a contrast or variance merit, or a maximum projection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using MeritMethod = Zenlelio.Micro.Processing.ExtendedDepthOfFocus.MeritMethod;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Groups processing items into buckets keyed by their Bounds under the given comparer. The
    /// params constructor builds a BoundsStartEqualityComparer from the listed dimensions.
    /// </summary>
    internal sealed class ProcessingItemCollector : Buckets<SubsetBounds, IProcessingItem>
    {
        public ProcessingItemCollector(params ImageDimension[] startIndexCompareDimensions)
            : this(new BoundsStartEqualityComparer(startIndexCompareDimensions)) { }
        public ProcessingItemCollector(IEqualityComparer<SubsetBounds> bucketSorter)
            : base(bucketSorter, item => item.Bounds) { }
    }

    internal abstract class EdfBase : ProcessingFunctionTransformBase
    {
        /// <summary>
        /// All shown subclasses report the single channel name C0 for their output.
        /// </summary>
        private static readonly string[] channelNames = new[] {"C0"};

        public EdfBase([CanBeNull] ILog2 logger, IXStorage functionParameters) : base(logger, functionParameters) { }

        protected override string[] GetChannelNames()
        {
            return channelNames;
        }

        public override IProcessingItem[] Process(IProcessingItem[] items, CancellationToken token)
        {
            bool multipleZ = items != null && items.Select(x => x.Bounds.StartZ).Distinct().Skip(1).Any();
            // Null input is returned as is, without calling the base transform.
            return multipleZ ? base.Process(items, token) : items;
        }

        [Conditional("DEBUG")]
        private static void CheckBounds(IProcessingItem[] items, IProcessingItem[] result)
        {
            var itemBounds = 
                items
                .Select(item => item.Bounds)
                .Aggregate(
                    new SubsetBounds(),
                    (a, b) =>
                    {
                        var c = b.Clone();
                        c.StartZ = 0;
                        a.Union(c);
                        return a;
                    });

            var resultBounds = result.Single().Bounds;
        }
    }

    internal sealed class EdfContrast : EdfBase
    {
        private readonly MeritMethod meritMethod;
        private readonly AlignmentQuality stackAlignment;

        public EdfContrast([CanBeNull] ILog2 logger, IXStorage functionParameters, MeritMethod meritMethod, AlignmentQuality stackAlignment = AlignmentQuality.None) 
            : base(logger, functionParameters)
        {
            this.meritMethod = meritMethod;
            this.stackAlignment = stackAlignment;
        }

        /// <summary>
        /// Contrast and Variance share this class and differ only in the merit method passed to the
        /// fusion function.
        /// </summary>
        protected override FunctionBase CreateCoreFunction(ImageDocument input, ImageDocument output)
        {
            return new ExtendedDepthOfFocus
            {
                Input = input,
                Output = output,
                FusionMethod = meritMethod,
                EDFZStackAlignment = stackAlignment,
            };
        }
    }

    internal sealed class EdfMaximumProjection : EdfBase
    {
        public EdfMaximumProjection([CanBeNull] ILog2 logger, IXStorage functionParameters)
            : base(logger, functionParameters)
        {
        }

        protected override FunctionBase CreateCoreFunction(ImageDocument input, ImageDocument output)
        {
            // Size is the input's full Z extent, so the maximum is taken across every Z plane of
            // the input.
            return new OrthoView
            {
                Method = ProjectionMethod.Maximum,
                ViewDirection = ViewDirection.Frontal,
                Input = input,
                Output = output,
                Size = input.Bounds.SizeZ,
            };
        }
    }

    internal sealed class EdfWavelets : EdfBase
    {
        public EdfWavelets([CanBeNull] ILog2 logger, IXStorage functionParameters)
            : base(logger, functionParameters)
        {
        }

        protected override FunctionBase CreateCoreFunction(ImageDocument input, ImageDocument output)
        {
            return new ContentFusion
            {
                FusionMethod = TopoMapAlgorithm.Wavelets,
                Dimension3rd = ThirdProcessingDimension.Z,
                Input = input,
                Output = output,
            };
        }
    }

    [PlugInAttribute(typeof(IProcessingFilter))]
    public sealed class EdfFilter : ProcessingFunctionTransformFilterBase
    {
        private static readonly ImageDimension[] XYZ = { ImageDimension.X, ImageDimension.Y, ImageDimension.Z };

        private static readonly ImageDimension[] XYZC =
            new[] { ImageDimension.X, ImageDimension.Y, ImageDimension.Z, ImageDimension.C };

        private const string FusionMethodXmlElementName = "FusionMethod";
        private const string ProcessChannelsSeparatelyXmlElementName = "ProcessChannelsSeparately";
        /// <summary>
        /// Set by PrepareStartCore, and while true AddProcessingItem bypasses fusion. It stays
        /// false until PrepareStartCore runs, so items added before that go to the base filter.
        /// </summary>
        private bool shortCircuit;

        public EdfFilter(string filterName) : base(filterName) { }

        public ExtendedFocusMethod FusionMethod { get; set; }
        public bool ProcessChannelsSeparately { get; set; }

        /// <summary>
        /// With ProcessChannelsSeparately set, Channel is left out of the inner dimensions handed
        /// to the base class. Otherwise X, Y, Z and Channel are all inner.
        /// </summary>
        protected override ImageDimension[] InnerDimensions => ProcessChannelsSeparately ? XYZ : XYZC;

        public override void AddProcessingItem(IProcessingItem dataItem)
        {
            if (shortCircuit)
            {
                DeliverDownStream(dataItem);
            }
            else
            {
                base.AddProcessingItem(dataItem);
            }
        }

        /// <summary>
        /// Variance and Contrast both use EdfContrast with different merit methods; StackAlignment is
        /// the variance merit on the stack aligned first (as MultiMethodEdf's method of that value).
        /// Any value outside the five cases throws ArgumentOutOfRangeException.
        /// </summary>
        internal override IProcessingFunctionTransform CreateProcessingFunction()
        {
            switch (FusionMethod)
            {
                case ExtendedFocusMethod.Wavelets:
                    return new EdfWavelets(logger, FunctionParameters);
                case ExtendedFocusMethod.Variance:
                    return new EdfContrast(logger, FunctionParameters, MeritMethod.Variance);
                case ExtendedFocusMethod.Maximum:
                    return new EdfMaximumProjection(logger, FunctionParameters);
                case ExtendedFocusMethod.Contrast:
                    return new EdfContrast(logger, FunctionParameters, MeritMethod.Contrast);
                case ExtendedFocusMethod.StackAlignment:
                    return new EdfContrast(logger, FunctionParameters, MeritMethod.Variance, AlignmentQuality.High);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            // Fusion needs at least two planes. For example, a valid Z with SizeZ 5 keeps fusion
            // on, while SizeZ 1 or an invalid Z turns on pass-through.
            shortCircuit = !(ExpectedBounds.ValidZ && ExpectedBounds.SizeZ > 1);
        }
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing or blank element selects Wavelets. Any other text must be accepted by
            // Enum.Parse, such as the name SaveToXmlCore writes, or loading throws.
            var s = st.GetElementValue(FusionMethodXmlElementName, null);
            FusionMethod = string.IsNullOrWhiteSpace(s)
                ? ExtendedFocusMethod.Wavelets
                : (ExtendedFocusMethod)Enum.Parse(typeof(ExtendedFocusMethod), s);
            ProcessChannelsSeparately = st.GetElementValue(ProcessChannelsSeparatelyXmlElementName, false);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Stores the enum name, which LoadFromXmlCore parses back.
            st.AddElementValue(FusionMethodXmlElementName, FusionMethod.ToString());
            st.AddElementValue(ProcessChannelsSeparatelyXmlElementName, ProcessChannelsSeparately);
        }
    }
}
