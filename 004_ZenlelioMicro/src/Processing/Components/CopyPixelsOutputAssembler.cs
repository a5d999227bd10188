/*
 * Copies finished output tiles into one target image accessor. Add first asks the component
 * combiner whether the outputs' pixel types can be merged into the target's pixel type. If they
 * can, the merged image is copied; otherwise a single output is copied as it is. Copy clips the
 * tile to the output bounds and hands the image's buffer to the accessor. A nested variant, chosen
 * by GetOutputAssembler, also disposes each output and each merged component as soon as it has
 * been used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Components {

   public partial class CopyPixelsOutputAssembler : OutputAssemblerBase {
      [NotNull]
      private readonly ImageAccessor target;

      /// <summary>
      /// Can be replaced through ComponentCombiner; the fast-dispose variant puts its own combiner
      /// here in its constructor.
      /// </summary>
      private IPixelComponentCombiner componentCombiner = new DefaultPixelComponentCombiner();

      protected CopyPixelsOutputAssembler([NotNull] ImageAccessor target) {
         if (target == null)
            throw new ArgumentNullException("target");
         this.target = target;
      }

      [NotNull]
      public IPixelComponentCombiner ComponentCombiner {
         get {
            return componentCombiner;
         }
         set {
            if (value == null)
               throw new ArgumentNullException("value");
            componentCombiner = value;
         }
      }

      [NotNull]
      public ImageAccessor Target {
         get {
            return target;
         }
      }

      /// <summary>
      /// True only for the nested fast-dispose variant, which GetOutputAssembler creates when
      /// disposeImage2ds is true.
      /// </summary>
      public virtual bool DisposesImage2ds {
         get {
            return this is FastDisposeCopyPixelsOutputAssembler;
         }
      }

      public static CopyPixelsOutputAssembler GetOutputAssembler(ImageAccessor target, bool disposeImage2ds) {
         return disposeImage2ds ? new FastDisposeCopyPixelsOutputAssembler(target) : new CopyPixelsOutputAssembler(target);
      }

      public static CopyPixelsOutputAssembler GetOutputAssembler(ImageAccessor target, bool disposeImage2ds, ThirdProcessingDimension thirdProcessingDimension) {
         var oa = GetOutputAssembler(target, disposeImage2ds);
         oa.ThirdProcessingDimension = thirdProcessingDimension;
         return oa;
      }

      public override void Add([NotNull] IEnumerable<Image2d> outputs, [NotNull] SubsetBounds outputBounds) {
         var outputsArray = outputs.ToArray();
         var types = outputsArray.Select(o => o.PixelType).ToArray();
         var targetPixelType = target.PixelType;
         // With DefaultPixelComponentCombiner, support needs two or more outputs that share one
         // pixel type, so a single output falls through to the else branch. The merged image is
         // owned here and disposed by using once it has been copied; the outputs themselves are
         // not disposed by this class.
         if (this.ComponentCombiner.SupportsConversion(types, targetPixelType)) {
            using (var image = this.ComponentCombiner.Combine(outputsArray, targetPixelType))
               Copy(image, outputBounds);
         } else {
            // Several outputs that cannot be merged are rejected rather than copying just one of
            // them.
            if (outputsArray.Length == 1)
               Copy(outputsArray[0], outputBounds);
            else
               throw new ImageProcessingException("Don't know how to combine the output Image2ds.");
         }
      }

      public override void Close() {
      }

      private void Copy(Image2d image, SubsetBounds outputBounds) {
         // A zero-width or zero-height tile is skipped before access is begun.
         if (image.Width == 0 || image.Height == 0)
            return;

         image.BeginAccess();

         // The copied area is the smaller of the requested bounds and the image, per axis: bounds
         // of 256x256 with a 200x256 image copy 200x256.
         var sizeX = Math.Min(outputBounds.SizeX, image.Width);
         var sizeY = Math.Min(outputBounds.SizeY, image.Height);
         // Reading starts at the image's left and top border offsets, so the border margin is not
         // copied.
         var sourceRect = new Int32Rect(image.Border.Left, image.Border.Top, sizeX, sizeY);

         // The clamped size is written to the clone rather than to outputBounds.
         var bounds = outputBounds.Clone();
         bounds.SizeX = sizeX;
         bounds.SizeY = sizeY;

         target.CopyPixelsFromBuffer(
            bounds: bounds,
            shieldRect: Int32Rect.Empty,
            buffer: image.GetDataBuffer(),
            bufferSize: image.BufferSize,
            sourceStride: image.Stride,
            sourcePixelType: image.PixelType,
            sourceRect: sourceRect,
            targetRect: Int32Rect.Empty);

         image.EndAccess();
      }

      private sealed class FastDisposeCopyPixelsOutputAssembler : CopyPixelsOutputAssembler {
         public FastDisposeCopyPixelsOutputAssembler(ImageAccessor target)
            : base(target) {
            this.ComponentCombiner = new FastDisposePixelComponentCombiner();
         }

         /// <summary>
         /// Outputs are disposed only after the base copy has finished with them.
         /// </summary>
         public override void Add(IEnumerable<Image2d> outputs, SubsetBounds outputBounds) {
            try {
               base.Add(outputs, outputBounds);
            } finally {
               outputs.DisposeAll();
            }
         }

         public override void Add(IEnumerable<IImageXd> outputs, SubsetBounds outputBounds) {
            try {
               base.Add(outputs, outputBounds);
            } finally {
               outputs.DisposeAll();
            }
         }

         private sealed class FastDisposePixelComponentCombiner : DefaultPixelComponentCombiner {
            /// <summary>
            /// Both parts are disposed as soon as the merged image exists, which releases their
            /// memory before the copy runs.
            /// </summary>
            protected override Image2d Combine(Image2d real, Image2d imaginary) {
               var combined = base.Combine(real, imaginary);
               real.Dispose();
               imaginary.Dispose();
               return combined;
            }

            /// <summary>
            /// The three components are disposed right after the base merge returns.
            /// </summary>
            protected override Image2d Combine(Image2d red, Image2d green, Image2d blue) {
               var combined = base.Combine(red, green, blue);
               red.Dispose();
               green.Dispose();
               blue.Dispose();
               return combined;
            }
         }
      }
   }
}
