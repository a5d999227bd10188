/*
 * Merges separately computed single-channel or complex images into one colour or complex image.
 * Combine(Image2d[], PixelType) checks the request against SupportsConversion and requires equal
 * sizes. It then works out which pixel type each component must have, converts copies of the
 * inputs to that type where they differ, and passes them to CombineCore. CombineCore chooses by
 * component count between the real/imaginary overload, the blue/green/red overload and a six-image
 * path built from both. The overloads allocate the result, fill it through per-format routines and
 * end access on their inputs; the caller owns the returned image.
 */
using System;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.SharedPatterns.Collections;

using Image2d = CyriTix.Primitives.Image2d;

namespace Zenlelio.Micro.Processing.Components {
   /// <summary>
   /// Combines two Gray32Float images into one Gray64ComplexFloat image, three Gray32Float images into one Bgr96Float image and six Gray32Float images into one Bgr192ComplexFloat image.
   /// </summary>
   public partial class DefaultPixelComponentCombiner : IPixelComponentCombiner {
      public Image2d Combine(Image2d[] images, PixelType targetPixelType) {
         // SupportsConversion rejects empty and one-element arrays, mixed pixel types and a source
         // type equal to the target. Every later step therefore sees at least two images of one
         // type.
         if (!SupportsConversion(images.Select(i => i.PixelType).ToArray(), targetPixelType))
            throw new InvalidOperationException("The desired conversion is not supported.");
         if (images.Any()) {
            var width = images.First().Width;
            var height = images.First().Height;
            // Sizes are compared against the first image; a single mismatch rejects the whole set.
            if (images.Any(i => i.Width != width || i.Height != height))
               throw new InvalidOperationException("All images must have the same size.");
         }

         // all images have the same pixel type
         var sourcePixelType = images.Select(i => i.PixelType).First();
         var numberOfOutputs = images.Length;

         // For Bgr192ComplexFloat the count decides the component type; other targets use the
         // target's own component type.
         var componentPixelType = GetComponentPixelType(targetPixelType, numberOfOutputs);

         Image2d image;
         if (componentPixelType == sourcePixelType)
            image = CombineCore(images, numberOfOutputs);
         else {
            // The converted copies are owned here. They are allocated with their pixels copied
            // into the component type, and the finally block always disposes them, whether
            // combining succeeds or throws.
            var _convertedImages = new Image2d[numberOfOutputs];
            try {
               for (int k = 0; k < _convertedImages.Length; k++) {
                  _convertedImages[k] = new Image2d();
                  var target = _convertedImages[k];
                  target.InitializeFrom(images[k], Image2dInitializeModes.AllocateMemory | Image2dInitializeModes.CopyContent, componentPixelType);
               }
               image = CombineCore(_convertedImages, numberOfOutputs);
            } finally {
               _convertedImages.DisposeAll();
            }
         }
         // Access on the original inputs ends here, after combining. The overloads end access on
         // the images they were given, which in the else branch are the converted copies.
         EnumerableExtensions.ForEach(images, img => img.EndAccess());
         return image;
      }

      public bool SupportsConversion(PixelType[] pixelTypes, PixelType targetPixelType) {
         if (pixelTypes == null)
            throw new ArgumentNullException("pixelTypes");

         // Fewer than two types, the empty array included, leave nothing to merge.
         if (pixelTypes.Length <= 1)
            return false;

         var sourcePixelType = pixelTypes.First();
         var sourceMatches = pixelTypes.All(t => t == sourcePixelType);
         // Example: [Gray32Float, Gray32Float] towards Gray64ComplexFloat passes this check, while
         // [Gray32Float, Gray16], or [Bgr96Float, Bgr96Float] towards Bgr96Float, returns false.
         if (!sourceMatches || sourcePixelType == targetPixelType)
            return false;

         bool supportsRecombination;
         switch (targetPixelType) {
            // A gray target is never assembled from components.
            case PixelType.Gray8:
            case PixelType.Gray16:
            case PixelType.Gray32Float:
               supportsRecombination = false;
               break;

            case PixelType.Bgr24:
            case PixelType.Bgr48:
            case PixelType.Bgr96Float:
               // Three non-colour planes, one each for blue, green and red.
               supportsRecombination = pixelTypes.Length == 3 && !sourcePixelType.GetIsColor();
               break;

            case PixelType.Bgra32:
               supportsRecombination = pixelTypes.Length == 4 && !sourcePixelType.GetIsColor();
               break;

            case PixelType.Gray64ComplexFloat:
               // Two images form the real and imaginary parts; a complex colour source cannot form
               // a gray complex pixel.
               supportsRecombination = pixelTypes.Length == 2 && sourcePixelType != PixelType.Bgr192ComplexFloat;
               break;

            case PixelType.Bgr192ComplexFloat:
               // Three source shapes are accepted: three complex planes, two colour images used as
               // real and imaginary parts, or six gray planes that alternate real and imaginary
               // for each channel.
               if (sourcePixelType == PixelType.Gray64ComplexFloat)
                  supportsRecombination = pixelTypes.Length == 3;
               else if (sourcePixelType.GetIsColor())
                  supportsRecombination = pixelTypes.Length == 2;
               else // gray
                  supportsRecombination = pixelTypes.Length == 6;

               break;

            default:
               // Target types not listed throw instead of returning false.
               throw new ArgumentOutOfRangeException("targetPixelType");
         }
         return supportsRecombination;
      }

      protected virtual Image2d Combine([NotNull] Image2d blue, [NotNull] Image2d green, [NotNull] Image2d red) {
         // The colour type follows red's pixel type and is checked again here, because this
         // overload can be reached without the array-based Combine.
         var targetColorPixelType = red.PixelType.GetColorPixelType();
         if (!SupportsConversion(new[] { blue.PixelType, green.PixelType, red.PixelType }, targetColorPixelType))
            throw new InvalidOperationException("Cannot combine these pixel types.");

         // The result's size is taken from red alone.
         var combinedImage = new Image2d(red.Width, red.Height, targetColorPixelType);
         try {
            switch (red.PixelType) {
               case PixelType.Gray8:
                  CombineGray8ToBgr24(blue, green, red, combinedImage);
                  break;
               case PixelType.Gray16:
                  CombineGray16ToBgr48(blue, green, red, combinedImage);
                  break;
               case PixelType.Gray32Float:
                  CombineGray32FloatToBgr96Float(blue, green, red, combinedImage);
                  break;
               case PixelType.Gray64ComplexFloat:
                  CombineGray64ComplexFloatToBgr192ComplexFloat(blue, green, red, combinedImage);
                  break;
            }
         } catch {
            combinedImage.Dispose();
            throw;
         }
         blue.EndAccess();
         green.EndAccess();
         red.EndAccess();
         return combinedImage;
      }

      protected virtual Image2d Combine([NotNull] Image2d real, [NotNull] Image2d imaginaryPart) {
         // Throws ArgumentOutOfRangeException for anything other than Gray32Float or Bgr96Float,
         // before any allocation.
         var targetComplexPixelType = GetComplexPixelType(real.PixelType);
         var complexImage = new Image2d(real.Width, real.Height, targetComplexPixelType);
         try {
            // Any type other than Gray32Float that reaches this point is Bgr96Float, because
            // GetComplexPixelType has already thrown for every other type.
            if (real.PixelType == PixelType.Gray32Float)
               CombineGray32FloatToGray64ComplexFloat(real, imaginaryPart, complexImage);
            else
               CombineBgr96FloatToBgr192ComplexFloat(real, imaginaryPart, complexImage);
         } catch {
            complexImage.Dispose();
            throw;
         }
         real.EndAccess();
         imaginaryPart.EndAccess();
         return complexImage;
      }

      private static PixelType GetComplexPixelType(PixelType pixelType) {
         switch (pixelType) {
            case PixelType.Gray32Float:
               return PixelType.Gray64ComplexFloat;
            case PixelType.Bgr96Float:
               return PixelType.Bgr192ComplexFloat;
            default:
               throw new ArgumentOutOfRangeException("pixelType");
         }
      }

      private static PixelType GetComponentPixelType(PixelType targetPixelType, int numberOfComponents) {
         var componentPixelType = targetPixelType.GetComponentPixelType();
         // Example: Bgr192ComplexFloat with 2 components gives Bgr96Float (real and imaginary
         // colour images), and with 3 it gives Gray64ComplexFloat (one complex plane per channel).
         // Any other count keeps the extension's result.
         if (targetPixelType == PixelType.Bgr192ComplexFloat)
            switch (numberOfComponents) {
               case 2:
                  componentPixelType = PixelType.Bgr96Float;
                  break;
               case 3:
                  componentPixelType = PixelType.Gray64ComplexFloat;
                  break;
            }
         return componentPixelType;
      }

      private static void CheckSameHeight([PublicAPI] Image2d realPart, Image2d imaginaryPart) {
         if (realPart.Height != imaginaryPart.Height) {
            var paramName = "imaginaryPart";
            throw new ArgumentException("realPart and imaginaryPart must have the same height.", paramName);
         }
      }

      private static void CheckSameWidth([PublicAPI] Image2d realPart, Image2d imaginaryPart) {
         if (realPart.Width != imaginaryPart.Width) {
            var paramName = "imaginaryPart";
            throw new ArgumentException("realPart and imaginaryPart must have the same width.", paramName);
         }
      }

      /// <summary>
      /// paramName lets the caller name the offending argument in the exception.
      /// </summary>
      private static void CheckSameWidthAndHeight([PublicAPI] Image2d referenceImage, [PublicAPI] Image2d paramImage, string paramName) {
         if (paramImage.Width != referenceImage.Width || paramImage.Height != referenceImage.Height) {
            var _paramName = paramName;
            throw new ArgumentException("blue, green and red must have the same width and height.", _paramName);
         }
      }

      private Image2d CombineCore(Image2d[] images, int numberOfComponents) {
         // The data lock covers all inputs for the whole merge, and using releases it on return or
         // on throw.
         using (new ImageDataLock(images)) {
            switch (numberOfComponents) {
               case 2:
                  // split and join real and imaginary parts
                  return Combine(images[0], images[1]);
               case 3:
                  // split and join blue, green and red
                  return Combine(images[0], images[1], images[2]);
               case 4:
                  throw new NotImplementedException("Bgra combining is currently not implemented.");
               case 6:
                  // split and join three complex without losing complex information
                  return CombineGray32FloatToBgr192Complex(images);
            }
            throw new InvalidOperationException("We should never get here.");
         }
      }

      private Image2d CombineGray32FloatToBgr192Complex(Image2d[] outputs) {
         // The outputs alternate real and imaginary for each channel: [Bre, Bim, Gre, Gim, Rre,
         // Rim]. Even indices therefore form the real colour image and odd indices the imaginary
         // one, both in blue, green, red order. Both intermediate images are disposed by using
         // once the complex result is built.
         using (var realBgr96Float = Combine(outputs[0], outputs[2], outputs[4]))
         using (var imaginaryBgr96Float = Combine(outputs[1], outputs[3], outputs[5]))
            return Combine(realBgr96Float, imaginaryBgr96Float);
      }
   }
}
