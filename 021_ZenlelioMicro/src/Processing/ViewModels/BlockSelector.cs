/*
 * Narrows a linked image document to one block along the B dimension, for functions that cannot
 * process multi-block images. Document feeds MultiBlockImage, and MinimumB and MaximumB are bound
 * to that image's B bounds. IndexB is coerced into that range, and the selected block is published
 * as SingleBlockImage, which is what the input view model binds to. Changes also flow back: a
 * multi-block or foreign image arriving through SingleBlockImage is moved into MultiBlockImage and
 * Document. The isUpdatingSingleBlockImage flag keeps the selector's own writes to
 * SingleBlockImage from feeding into that path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    internal class BlockSelector : DocumentDependencyContainer
    {
        public BlockSelector()
        {
            // MinimumB tracks the image's first B index, and MaximumB comes from MinimumB and
            // SizeB through the converter. For StartB 0 and SizeB 4 the range is 0 to 3.
            var minBBinding = new Binding("MultiBlockImage.Bounds.StartB") {Source = this};
            BindingOperations.SetBinding(this, MinimumBProperty, minBBinding);
            var maxBbinding = new MultiBinding {Converter = maxBConverter};
            maxBbinding.Bindings.Add(new Binding("MinimumB") {Source = this});
            maxBbinding.Bindings.Add(new Binding("MultiBlockImage.Bounds.SizeB") {Source = this});
            BindingOperations.SetBinding(this, MaximumBProperty, maxBbinding);
        }

        private sealed class MaxBConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Returns UnsetValue when either input is not an int, for instance while
                // MultiBlockImage is null and the paths do not resolve. MaximumB then falls back
                // to its default of 0.
                if (values.Length != 2 || !(values[0] is int) || !(values[1] is int))
                {
                    return DependencyProperty.UnsetValue;
                }

                // Gives the last valid index, start plus size minus one: StartB 2 and SizeB 3 give
                // 4, covering blocks 2, 3 and 4.
                return (int)values[0] + (int)values[1] - 1;
            }

            object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter,
                                                      CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        private static readonly IMultiValueConverter maxBConverter = new MaxBConverter();

        /// <summary>
        /// A coercion callback clamps IndexB into MinimumB..MaximumB, and all properties of this
        /// class share one change handler that branches on the property name.
        /// </summary>
        public static readonly DependencyProperty IndexBProperty =
            DependencyProperty.Register("IndexB",
                                        typeof(int),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged, CoerceIndexB)); 

        public static readonly DependencyProperty MaximumBProperty =
            DependencyProperty.Register("MaximumB",
                                        typeof(int),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged)); 

        public static readonly DependencyProperty MinimumBProperty =
            DependencyProperty.Register("MinimumB",
                                        typeof(int),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged)); 

        public static readonly DependencyProperty MultiBlockImageProperty =
            DependencyProperty.Register("MultiBlockImage",
                                        typeof(ImageDocument),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged)); 

        public static readonly DependencyProperty SingleBlockImageProperty =
            DependencyProperty.Register("SingleBlockImage",
                                        typeof(IImage),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged));

        /// <summary>
        /// Read-only; only the change handler sets it, whenever the B range changes.
        /// </summary>
        private static readonly DependencyPropertyKey BlockSelectionVisibilityProperty =
            DependencyProperty.RegisterReadOnly("BlockSelectionVisibility",
                                        typeof(Visibility),
                                        typeof(BlockSelector),
                                        new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility BlockSelectionVisibility
        {
            get { return (Visibility)GetValue(BlockSelectionVisibilityProperty.DependencyProperty); }
        }

        public int IndexB
        {
            get { return (int)GetValue(IndexBProperty); }
            set { SetValue(IndexBProperty, value); }
        }

        public int MaximumB
        {
            get { return (int)GetValue(MaximumBProperty); }
            set { SetValue(MaximumBProperty, value); }
        }

        public int MinimumB
        {
            get { return (int)GetValue(MinimumBProperty); }
            set { SetValue(MinimumBProperty, value); }
        }

        public ImageDocument MultiBlockImage
        {
            get { return (ImageDocument)GetValue(MultiBlockImageProperty); }
            set { SetValue(MultiBlockImageProperty, value); }
        }

        /// <summary>
        /// Null whenever SingleBlockImage is not itself an ImageDocument.
        /// </summary>
        public ImageDocument SelectedBlockImage
        {
            get { return SingleBlockImage as ImageDocument; }
        }

        public IImage SingleBlockImage
        {
            get { return (IImage)GetValue(SingleBlockImageProperty); }
            set { SetValue(SingleBlockImageProperty, value); }
        }

        /// <summary>
        /// Resolves SingleBlockImage to the document behind it. An ImageAccessor gives its
        /// container if that is an ImageDocument, any other value gives itself if it is an
        /// ImageDocument, and everything else gives null.
        /// </summary>
        private ImageDocument SingleBlockImageDocument
        {
            get
            {
                var imageAccessor = SingleBlockImage as ImageAccessor;
                return imageAccessor != null
                           ? imageAccessor.Container as ImageDocument
                           : SingleBlockImage as ImageDocument;
            }
        }

        /// <summary>
        /// MultiBlockImage is set before the base handler runs, so the block selection is already
        /// updated when Viewer is looked up and DocumentChanged is raised.
        /// </summary>
        protected override void OnDocumentChanged(DependencyPropertyChangedEventArgs arg)
        {
            MultiBlockImage = Document as ImageDocument;
            base.OnDocumentChanged(arg);
        }

        /// <summary>
        /// Wraps MultiBlockImage so that only the block whose StartB equals effectiveB is selected.
        /// The name shows the block number one-based, so index 0 gives a name like "Sample (Block
        /// 1)". MultiBlockImage must not be null, because its Name is read.
        /// </summary>
        protected virtual void UpdateSingleBlockImage(int effectiveB)
        {
            var block = new ImageDocumentWrapper(MultiBlockImage, b => b.Bounds.StartB == effectiveB);
            block.Name = Localizer.Instance.GetStringFormat("ImageDocumentBlockSelector_SingleBlockImageNameFormat",
                                                            "{0} ({1} {2})",
                                                            MultiBlockImage.Name,
                                                            Localizer.Instance.GetString("S_Block","Block"),
                                                            effectiveB + 1);
            SingleBlockImage = block;
        }

        /// <summary>
        /// Non-int values pass through unchanged. MaximumB is applied before MinimumB, so with an
        /// inverted range the result is MinimumB: minimum 2 and maximum 0 turn any value into 2.
        /// With range 0..3, 7 becomes 3 and -1 becomes 0.
        /// </summary>
        private static object CoerceIndexB(DependencyObject d, object baseValue)
        {
            var blockSelection = (BlockSelector)d;
            object coerceIndexB = baseValue;
            if (baseValue is int) {
                int newValue = (int)baseValue;
                newValue = Math.Min(blockSelection.MaximumB, newValue);
                newValue = Math.Max(blockSelection.MinimumB, newValue);
                coerceIndexB = newValue;
            }

            return coerceIndexB;
        }

        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var self = (BlockSelector)sender;

            // Because && binds tighter than ||, this branch runs in two cases. One is a
            // SingleBlockImage change to something with no image document behind it while a
            // multi-block image is linked. The other is any property change while SingleBlockImage
            // resolves to a document with more than one block, except an outside SingleBlockImage
            // change to a document other than the linked one, which the switch hands over below.
            // Document is then pointed at the
            // multi-block image, or at that document if none is linked, and the selection is
            // rebuilt. The per-property handling below is skipped.
            if (e.Property.Name == "SingleBlockImage" &&
                self.MultiBlockImage != null &&
                self.SingleBlockImageDocument == null
                ||
                self.SingleBlockImageDocument != null && self.SingleBlockImageDocument.Bounds.SizeB > 1 &&
                !(e.Property.Name == "SingleBlockImage" && !self.isUpdatingSingleBlockImage &&
                  self.SingleBlockImageDocument != self.MultiBlockImage))
            {
                // update outside control
                if (self.MultiBlockImage != null)
                {
                    self.Document = self.MultiBlockImage;
                }
                else
                {
                    self.Document = self.SingleBlockImageDocument;
                }

                self.UpdateSingleBlockImage(e.Property);
                return;
            }

            switch (e.Property.Name)
            {
                case "MinimumB":
                case "MaximumB":
                    // Re-adjust the index if needed.

                    self.CoerceValue(IndexBProperty);
                    // IndexB has just been re-clamped to the new range. The selection control
                    // becomes visible only when MaximumB exceeds MinimumB, meaning at least two
                    // blocks exist.
                    self.SetValue(BlockSelectionVisibilityProperty, self.MaximumB > self.MinimumB
                                                                        ? Visibility.Visible
                                                                        : Visibility.Collapsed);
                    break;

                case "MultiBlockImage":
                    // Document follows the new image. Passing MultiBlockImageProperty forces a new
                    // wrapper even when the index is unchanged.
                    self.Document = self.MultiBlockImage;
                    self.UpdateSingleBlockImage(e.Property);
                    break;

                case "IndexB":
                    self.UpdateSingleBlockImage(e.Property);
                    break;

                case "SingleBlockImage":
                    // Skipped while the selector writes SingleBlockImage itself, so only outside
                    // values, such as the bound input Value, are taken as a new source image.
                    if (!self.isUpdatingSingleBlockImage)
                    {
                        var singleBlockDoc = self.SingleBlockImageDocument;

                        // The document is captured now, so the deferred call applies the value
                        // seen in this notification even if SingleBlockImage changes again first.
                        var doSetMultiBlockImage = new Action(() => self.MultiBlockImage = singleBlockDoc);

                        // Note that we cannot to this in the change notification.
                        if (singleBlockDoc == null || !singleBlockDoc.Bounds.ValidB || singleBlockDoc.Bounds.SizeB <= 1)
                        {
                            doSetMultiBlockImage();
                        }
                        else
                        {
                            // Applying a multi-block document replaces SingleBlockImage with a
                            // wrapper. Doing that now would nest a second SingleBlockImage change
                            // inside this one, so it runs later at DataBind priority.
                            self.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, doSetMultiBlockImage); 
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// True only while the selection is being rebuilt; the finally block resets it even when an
        /// exception escapes.
        /// </summary>
        private bool isUpdatingSingleBlockImage;

        /// <summary>
        /// Rebuilds the selection, and no image clears it. When SingleBlockImage already is the
        /// multi-block image and that image has at most one block, nothing changes. Otherwise an
        /// image without valid B bounds, or with exactly one block, is used unwrapped, and a
        /// multi-block image is wrapped at the clamped IndexB.
        /// </summary>
        private void UpdateSingleBlockImage(DependencyProperty changedProperty)
        {
            isUpdatingSingleBlockImage = true;
            try {
                if (MultiBlockImage == null) {
                    SingleBlockImage = null;
                    return;
                }

                if (SingleBlockImageDocument != MultiBlockImage || SingleBlockImageDocument.Bounds.SizeB > 1) {
                    // The SingleBlockImage has no projected blocks (just one block in size)
                    // or it points to a nother image. In any case take the current multiblockimage
                    // if can be 

                    SubsetBounds multiBlockBounds = MultiBlockImage.Bounds;
                    if (!multiBlockBounds.ValidB || multiBlockBounds.SizeB == 1) {
                        SingleBlockImage = MultiBlockImage;
                    }
                    else {
                        int newB = IndexB;
                        // Clamps to the image's own StartB..StartB+SizeB-1, independently of
                        // MinimumB and MaximumB. With StartB 1 and SizeB 3, IndexB 5 gives 3 and
                        // IndexB 0 gives 1.
                        newB = Math.Min(newB, multiBlockBounds.SizeB + multiBlockBounds.StartB - 1);
                        newB = Math.Max(newB, multiBlockBounds.StartB);
                        // A new wrapper is built only when none exists, when the image itself
                        // changed or when the clamped index names another block; otherwise the
                        // current wrapper is kept.
                        if (SingleBlockImage == null ||
                            changedProperty == MultiBlockImageProperty ||
                            newB != SingleBlockImage.Bounds.StartB) {
                            UpdateSingleBlockImage(newB);
                        }
                    }
                }
            }
            finally {
                isUpdatingSingleBlockImage = false;
            }
        }
    }
}
