/*
 * Exposes binary and mask image operations to scripts, each in a short overload that forwards with
 * interactive false and a full overload that does the work. The full overload rejects null images
 * with ArgumentNullException. In interactive mode it builds a processing function object from the
 * image cores and parameters and hands it to InteractiveFunctionExecute. Otherwise it calls the
 * matching ProcessingCore method and wraps the returned core in a new ZenImage. Image-only
 * overloads of parameterised operations first fill a temporary function object with the last used
 * parameters.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Class to handle all binary functions compatible with AV4
    /// </summary>
    public class Binary : StandardOleMarshalObject
    {
        /// <summary>
        /// Combines two images by boolean 'and' function.
        /// </summary>
        /// <param name="input1">First image.</param>
        /// <param name="input2">Second image.</param>
        /// <returns>Combined image.</returns>
        public ZenImage And(ZenImage input1, ZenImage input2)
        {
            // This is the non-interactive shortcut. It goes straight to the full overload with
            // interactive false, so the null checks there still apply.
            return And(input1, input2, false);
        }

        /// <summary>
        /// Combines two images by boolean 'and' function.
        /// </summary>
        /// <param name="input1">First image.</param>
        /// <param name="input2">Second image.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Combined image.</returns>
        public ZenImage And(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Both inputs are checked before any Core is read. A null image is therefore reported
            // by its parameter name instead of surfacing as a NullReferenceException on .Core.
            if (input1 == null)
            {
                throw new ArgumentNullException("input1");
            }
            if (input2 == null)
            {
                throw new ArgumentNullException("input2");
            }

            // Interactive mode hands a configured function object to InteractiveFunctionExecute
            // instead of calling And directly. That call already returns a ZenImage, so this path
            // does no wrapping.
            if (interactive)
            {
                Zenlelio.Micro.Processing.And function = new Zenlelio.Micro.Processing.And
                                                  {
                                                      Input = input1.Core,
                                                      Input2 = input2.Core,
                                                  };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }

            // The core returned by ProcessingCore.And is wrapped in a new ZenImage on every call.
            return new ZenImage(ZenProcessing.ProcessingCore.And(input1.Core, input2.Core));
        }

        /// <summary>
        /// Applys a mask to an image.
        /// </summary>
        /// <param name="input">Image on which to appy mask.</param>
        /// <param name="mask">Mask to apply on input image.</param>
        /// <returns>Image with masked regions.</returns>
        public ZenImage ApplyMask(ZenImage input, ZenImage mask)
        {
            // This non-interactive shortcut forwards unchanged, so the image and mask keep their
            // order.
            return ApplyMask(input, mask, false);
        }

        /// <summary>
        /// Applys a mask to an image.
        /// </summary>
        /// <param name="input">Image on which to appy mask.</param>
        /// <param name="mask">Mask to apply on input image.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Image with masked regions.</returns>
        public ZenImage ApplyMask(ZenImage input, ZenImage mask, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // The mask is checked after the input, so when both are null the exception names
            // input.
            if (mask == null)
            {
                throw new ArgumentNullException("mask");
            }
            // The function object gets the image as Input and the mask as Mask. The direct call
            // below keeps the same order, image first and mask second.
            if (interactive)
            {
                Zenlelio.Micro.Processing.ApplyMask function = new Zenlelio.Micro.Processing.ApplyMask
                                                        {
                                                            Input = input.Core,
                                                            Mask = mask.Core,
                                                        };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The result core of the direct mask operation is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.ApplyMask(input.Core, mask.Core));
        }

        /// <summary>
        /// Replaces every pixel value with the distance from the nearest mask border. The calculation is based on
        /// Euclidean distances.
        /// </summary>
        /// <param name="input">Mask image input (binary or labelled).</param>
        /// <returns>Distance image.</returns>
        public ZenImage Distance(ZenImage input)
        {
            // Distance takes nothing but the image, so unlike Exoskeleton or Scrap its short form
            // needs no stored parameters and just fixes interactive to false.
            return Distance(input, false);
        }

        /// <summary>
        /// Replaces every pixel value with the distance from the nearest mask border. The calculation is based on
        /// Euclidean distances.
        /// </summary>
        /// <param name="input">Mask image input (binary or labelled).</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Distance image.</returns>
        public ZenImage Distance(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // Only Input is set on the interactive Distance object, since the operation has no
            // further settings.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Distance function = new Zenlelio.Micro.Processing.Distance
                                                       {
                                                           Input = input.Core,
                                                       };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct distance transform's result core is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.Distance(input.Core));
        }

        /// <summary>
        /// Extracts the borders of a mask.
        /// </summary>
        /// <param name="input">Mask image from which to extract exoskeleton.</param>
        /// <param name="converge">True, to execute function multiple (count) times.</param>
        /// <param name="compatAV4">True if parameters and function from AxioVision4 schould be used.</param>
        /// <param name="count">Number of repetition of the function.</param>
        /// <returns>Binary image with exoskeleton of the objects in the image.</returns>
        public ZenImage Exoskeleton(ZenImage input, bool converge, bool compatAV4, int count)
        {
            // The explicit converge, compatAV4 and count values are forwarded unchanged, with
            // interactive false.
            return Exoskeleton(input, converge, compatAV4, count, false);
        }
        
        /// <summary>
        /// Extracts the borders of a mask.
        /// </summary>
        /// <param name="input">Mask image from which to extract exoskeleton.</param>
        /// <param name="converge">True, to execute function multiple (count) times.</param>
        /// <param name="compatAV4">True if parameters and function from AxioVision4 schould be used.</param>
        /// <param name="count">Number of repetition of the function.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Binary image with exoskeleton of the objects in the image.</returns>
        public ZenImage Exoskeleton(ZenImage input, bool converge, bool compatAV4, int count, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The interactive object carries all four settings. Count is passed even when converge
            // is false, and no range check happens here, so a zero or negative count reaches the
            // processing layer as given.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Exoskeleton function = new Zenlelio.Micro.Processing.Exoskeleton
                                                          {
                                                              Input = input.Core,
                                                              Converge = converge,
                                                              CompatAV4 = compatAV4,
                                                              Count = count
                                                          };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call takes the same four values in the same order as the function object
            // above: image, converge, compatAV4, count.
            return new ZenImage(ZenProcessing.ProcessingCore.Exoskeleton(input.Core, converge, compatAV4, count));
        }

        /// <summary>
        /// Extracts the borders of a mask.
        /// </summary>
        /// <param name="input">Mask image from which to extract exoskeleton.</param>
        /// <returns>Binary image with exoskeleton of the objects in the image.</returns>
        public ZenImage Exoskeleton(ZenImage input)
        {
            // The image-only form does not use fixed defaults. It goes through the overload below,
            // which fetches the last used parameters.
            return Exoskeleton(input, false);
        }

        /// <summary>
        /// Extracts the borders of a mask.
        /// </summary>
        /// <param name="input">Mask image from which to extract exoskeleton.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Binary image with exoskeleton of the objects in the image.</returns>
        public ZenImage Exoskeleton(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // This temporary Exoskeleton object only serves to fetch stored settings; it is never
            // executed. The using block disposes it once the nested call has returned, after its
            // values were copied into plain arguments.
            using (var function = new Zenlelio.Micro.Processing.Exoskeleton())
            {
                function.Input = input.Core;
                // The input image is assigned before the last used parameters are loaded into the
                // temporary object.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Converge, CompatAV4 and Count are read back and passed to the five-argument
                // overload. In interactive mode that overload builds a second, separate function
                // object from them.
                return Exoskeleton(input, function.Converge, function.CompatAV4, function.Count, interactive);
            }
            
        }

        /// <summary>
        /// Detects and fills holes in a mask.
        /// </summary>
        /// <param name="input">Mask image with holes.</param>
        /// <returns>Image after hole-filling.</returns>
        public ZenImage FillHoles(ZenImage input)
        {
            // This non-interactive shortcut for hole filling forwards with interactive false.
            return FillHoles(input, false);
        }

        /// <summary>
        /// Detects and fills holes in a mask.
        /// </summary>
        /// <param name="input">Mask image with holes.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Image after hole-filling.</returns>
        public ZenImage FillHoles(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Hole filling has no settings beyond the image, so the interactive object needs only
            // Input.
            if (interactive)
            {
                Zenlelio.Micro.Processing.FillHoles function = new Zenlelio.Micro.Processing.FillHoles
                {
                    Input = input.Core,
                };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The filled mask comes back as a core object and is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.FillHoles(input.Core));
        }

        /// <summary>
        /// Inverts an input mask.
        /// </summary>
        /// <param name="input">Any image (binary, feature or label image).</param>
        /// <returns>Inverted mask.</returns>
        public ZenImage Invert(ZenImage input)
        {
            // This non-interactive shortcut for inversion forwards with interactive false.
            return Invert(input, false);
        }

        /// <summary>
        /// Inverts an input mask.
        /// </summary>
        /// <param name="input">Any image (binary, feature or label image).</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Inverted mask.</returns>
        public ZenImage Invert(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // Inversion takes only the image, so the interactive object sets Input alone.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Invert function = new Zenlelio.Micro.Processing.Invert
                                                     {
                                                         Input = input.Core,
                                                     };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The inverted core is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.Invert(input.Core));
        }

        /// <summary>
        /// Assigns each discrete segment a unique consecutive number.
        /// </summary>
        /// <param name="input">Discrete segment image.</param>
        /// <param name="labelBackground">True if an object should be assigned to the background.</param>
        /// <param name="localLabels">True for labels based on objects or false for absolute labels based on image frame.</param>
        /// <returns>Labeled image (32-bit).</returns>
        public ZenImage LabelImage(ZenImage input, bool labelBackground, bool localLabels)
        {
            // The explicit labelBackground and localLabels values are forwarded unchanged, with
            // interactive false.
            return LabelImage(input, labelBackground, localLabels, false);
        }

        /// <summary>
        /// Assigns each discrete segment a unique consecutive number.
        /// </summary>
        /// <param name="input">Discrete segment image.</param>
        /// <param name="labelBackground">True if an object should be assigned to the background.</param>
        /// <param name="localLabels">True for labels based on objects or false for absolute labels based on image frame.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Labeled image (32-bit).</returns>
        public ZenImage LabelImage(ZenImage input, bool labelBackground, bool localLabels, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Both flags go onto the interactive object under the same names. No other labelling
            // setting is set here.
            if (interactive)
            {
                Zenlelio.Micro.Processing.LabelImage function = new Zenlelio.Micro.Processing.LabelImage
                                                         {
                                                             Input = input.Core,
                                                             LabelBackground = labelBackground,
                                                             LocalLabels = localLabels,
                                                         };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call passes labelBackground before localLabels, matching the order of the
            // public parameters.
            return new ZenImage(ZenProcessing.ProcessingCore.LabelImage(input.Core, labelBackground, localLabels));
        }

        /// <summary>
        /// Assigns each discrete segment a unique consecutive number
        /// </summary>
        /// <param name="input">Discrete segment image.</param>
        /// <returns>Labeled image (32-bit).</returns>
        public ZenImage LabelImage(ZenImage input)
        {
            // The image-only form does not fix both flags to false. It takes them from the last
            // used LabelImage parameters through the overload below.
            return LabelImage(input, false);
        }

        /// <summary>
        /// Assigns each discrete segment a unique consecutive number
        /// </summary>
        /// <param name="input">Discrete segment image.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Labeled image (32-bit).</returns>
        public ZenImage LabelImage(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // A temporary LabelImage object is filled with stored settings and disposed after the
            // nested call returns. It is never executed itself.
            using (var function = new Zenlelio.Micro.Processing.LabelImage())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // LabelBackground and LocalLabels read from the stored parameters become the
                // explicit flags of the four-argument overload.
                return LabelImage(input, function.LabelBackground, function.LocalLabels, interactive);
            }
        }

        /// <summary>
        /// Marks objects from an image with a color
        /// </summary>
        /// <param name="input1">Selection mask.</param>
        /// <param name="input2">Image to be used for the completion map.</param>
        /// <param name="selectMarked">True for objects overlying the mask, false for objects outside the mask.</param>
        /// <returns>Resulting image is a feature image with the marked objects (gray values = 230).</returns>
        public ZenImage MarkRegions(ZenImage input1, ZenImage input2, bool selectMarked)
        {
            // The explicit selectMarked value is forwarded with interactive false.
            return MarkRegions(input1, input2, selectMarked, false);
        }

        /// <summary>
        /// Marks objects from an image with a color
        /// </summary>
        /// <param name="input1">Selection mask.</param>
        /// <param name="input2">Image to be used for the completion map.</param>
        /// <param name="selectMarked">True for objects overlying the mask, false for objects outside the mask.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Resulting image is a feature image with the marked objects (gray values = 230).</returns>
        public ZenImage MarkRegions(ZenImage input1, ZenImage input2, bool selectMarked, bool interactive)
        {
            if (input1 == null)
            {
                throw new ArgumentNullException("input1");
            }
            // Both images must be present. The first is the selection mask and the second is the
            // image used for the completion map.
            if (input2 == null)
            {
                throw new ArgumentNullException("input2");
            }

            // input1 becomes Input and input2 becomes Input2, so the first argument is always the
            // selection mask on this path. The selectMarked flag goes onto the object as
            // SelectMarked.
            if (interactive)
            {
                Zenlelio.Micro.Processing.MarkRegions function = new Zenlelio.Micro.Processing.MarkRegions
                                                          {
                                                              Input = input1.Core,
                                                              Input2 = input2.Core,
                                                              SelectMarked = selectMarked,
                                                          };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call keeps the same order: selection mask, then image, then selectMarked.
            return new ZenImage(ZenProcessing.ProcessingCore.MarkRegions(input1.Core, input2.Core, selectMarked));
        }

        /// <summary>
        /// Marks objects outside the selection mask from an image with a color
        /// </summary>
        /// <param name="input1">Selection mask.</param>
        /// <param name="input2">Image to be used for the completion map.</param>
        /// <returns>Resulting image is a feature image with the marked objects (gray values = 230).</returns>
        public ZenImage MarkRegions(ZenImage input1, ZenImage input2)
        {
            // Unlike the other image-only forms, this one does not load last used parameters.
            // selectMarked is fixed to false, so it selects objects outside the mask, and it never
            // runs interactively.
            return MarkRegions(input1, input2, false);
        }

        /// <summary>
        /// Inserts the pixels from a second image (mask) into a given first one.
        /// </summary>
        /// <param name="input1">First image with image data.</param>
        /// <param name="input2">Image (mask), pixels of which should be taken over into the first one.</param>
        /// <returns>First image with inserted Mask.</returns>
        public ZenImage Or(ZenImage input1, ZenImage input2)
        {
            // This non-interactive shortcut for Or forwards with interactive false.
            return Or(input1, input2, false);
        }

        /// <summary>
        /// Inserts the pixels from a second image (mask) into a given first one.
        /// </summary>
        /// <param name="input1">First image with image data.</param>
        /// <param name="input2">Image (mask), pixels of which should be taken over into the first one.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>First image with inserted Mask.</returns>
        public ZenImage Or(ZenImage input1, ZenImage input2, bool interactive)
        {
            if (input1 == null)
            {
                throw new ArgumentNullException("input1");
            }
            if (input2 == null)
            {
                throw new ArgumentNullException("input2");
            }

            // The first image becomes Input and the second Input2, the same order the direct call
            // uses.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Or function = new Zenlelio.Micro.Processing.Or
                                                 {
                                                     Input = input1.Core,
                                                     Input2 = input2.Core,
                                                 };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The combined result core is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.Or(input1.Core, input2.Core));
        }

        /// <summary>
        /// Removes objects from an image.
        /// </summary>
        /// <param name="input">Selection mask or any other mask.</param>
        /// <param name="minArea">Minimum object area.</param>
        /// <param name="maxArea">Maximum object area.</param>
        /// <param name="selectInRange">True, if objects within the specified range should be removed from the image.</param>
        /// <returns>Image with remaining objects.</returns>
        public ZenImage Scrap(ZenImage input, long minArea, long maxArea, bool selectInRange)
        {
            // The explicit area range and selection flag are forwarded unchanged, with interactive
            // false.
            return Scrap(input, minArea, maxArea, selectInRange, false);
        }

        /// <summary>
        /// Removes objects from an image.
        /// </summary>
        /// <param name="input">Selection mask or any other mask.</param>
        /// <param name="minArea">Minimum object area.</param>
        /// <param name="maxArea">Maximum object area.</param>
        /// <param name="selectInRange">True, if objects within the specified range should be removed from the image.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Image with remaining objects.</returns>
        public ZenImage Scrap(ZenImage input, long minArea, long maxArea, bool selectInRange, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // minArea and maxArea are longs that go through uncompared. For example, minArea 10,
            // maxArea 500 and selectInRange true are handed over exactly as given, and the
            // processing layer decides what a reversed range means.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Scrap function = new Zenlelio.Micro.Processing.Scrap
                                                    {
                                                        Input = input.Core,
                                                        MinArea = minArea,
                                                        MaxArea = maxArea,
                                                        SelectInRange = selectInRange,
                                                    };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call uses the order image, minArea, maxArea, selectInRange, and the
            // result is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.Scrap(input.Core, minArea, maxArea, selectInRange));
        }

        /// <summary>
        /// Removes objects from an image.
        /// </summary>
        /// <param name="input">Selection mask or any other mask.</param>
        /// <returns>Image with remaining objects.</returns>
        public ZenImage Scrap(ZenImage input)
        {
            // The image-only form goes through the overload below, which uses the last used Scrap
            // settings rather than fixed values.
            return Scrap(input, false);
        }

        /// <summary>
        /// Removes objects from an image.
        /// </summary>
        /// <param name="input">Selection mask or any other mask.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Image with remaining objects.</returns>
        public ZenImage Scrap(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // A temporary Scrap object supplies MinArea, MaxArea and SelectInRange from the last
            // run. It is disposed after the nested call, which receives copies of those values.
            using (var function = new Zenlelio.Micro.Processing.Scrap())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The stored values become the explicit arguments of the five-argument overload,
                // and the caller's interactive flag is passed through.
                return Scrap(input, function.MinArea, function.MaxArea, function.SelectInRange, interactive);
            }
        }

        /// <summary>
        /// Shrinks foreground objects on an image.
        /// </summary>
        /// <param name="input">Mask on which to perform operation.</param>
        /// <param name="prune">True, if function is a simplified skeletonization.</param>
        /// <param name="converge">True, for endless repetition of the function.</param>
        /// <param name="thinningElement">Structure element in the center of the mask's reflection area.</param>
        /// <param name="count">Number of repetitions of the function (only relevant when Converge is set to false).</param>
        /// <returns>Thinned mask.</returns>
        public ZenImage Thinning(ZenImage input, bool prune, bool converge, ZenThinningElement thinningElement,
            int count)
        {
            // The explicit thinning settings are forwarded with interactive false.
            return Thinning(input, prune, converge, thinningElement, count, false);
        }

        /// <summary>
        /// Shrinks foreground objects on an image.
        /// </summary>
        /// <param name="input">Mask on which to perform operation.</param>
        /// <param name="prune">True, if function is a simplified skeletonization.</param>
        /// <param name="converge">True, for endless repetition of the function.</param>
        /// <param name="thinningElement">Structure element in the center of the mask's reflection area.</param>
        /// <param name="count">Number of repetitions of the function (only relevant when Converge is set to false).</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Thinned mask.</returns>
        public ZenImage Thinning(ZenImage input, bool prune, bool converge, ZenThinningElement thinningElement,
            int count, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // CompatAV4 is always false for thinning, in both branches, so this class offers no
            // way to request that variant. The thinning element is converted from the scripting
            // enumeration to the processing one with ToBaseEnum.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Thinning function = new Zenlelio.Micro.Processing.Thinning
                {
                    Input = input.Core,
                    Prune = prune,
                    Converge = converge,
                    ThinningElement = thinningElement.ToBaseEnum(),
                    Count = count,
                    CompatAV4 = false,
                };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call takes the same values in the same order. Its final false matches the
            // CompatAV4 setting of the interactive object.
            return new ZenImage(ZenProcessing.ProcessingCore.Thinning(input.Core, prune, converge, thinningElement.ToBaseEnum(), count, false));
        }

        /// <summary>
        /// Shrinks foreground objects on an image.
        /// </summary>
        /// <param name="input">Mask on which to perform operation.</param>
        /// <returns>Thinned mask.</returns>
        public ZenImage Thinning(ZenImage input)
        {
            // The image-only form goes through the overload below, which loads the last used
            // thinning settings.
            return Thinning(input, false);
        }

        /// <summary>
        /// Shrinks foreground objects on an image.
        /// </summary>
        /// <param name="input">Mask on which to perform operation.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Thinned mask.</returns>
        public ZenImage Thinning(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // A temporary Thinning object provides the stored Prune, Converge, ThinningElement and
            // Count. It is disposed after the nested call returns.
            using (var function = new Zenlelio.Micro.Processing.Thinning())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The stored element is in the processing enumeration, so ToScriptingEnum converts
                // it back here. The full overload then converts it forward again with ToBaseEnum.
                return Thinning(input, function.Prune, function.Converge, function.ThinningElement.ToScriptingEnum(),
                    function.Count, interactive);
            }
        }

        /// <summary>
        /// Divides objects into their areas of influence.
        /// </summary>
        /// <param name="input">Image on which to perform operation.</param>
        /// <param name="structureElement">Cross or square, 4, 8 or 24-neighborhood.</param>
        /// <param name="count">Number of repetitions of the function (only relevant when Converge is set to false).</param>
        /// <param name="converge">True, for endless repetition of the function.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Ultimate eroded image.</returns>
        public ZenImage UltimateErode(ZenImage input, ZenStructureElement structureElement, int count, bool converge, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // This overload takes count before converge, the reverse of Thinning and Exoskeleton,
            // which put converge first. Forwarding calls and the direct call below must keep that
            // order.
            if (interactive)
            {
                // The structure element is converted with ToBaseEnum, and count and converge are
                // stored as given without any range check.
                Zenlelio.Micro.Processing.UltimateErode function = new Zenlelio.Micro.Processing.UltimateErode
                {
                    Input = input.Core,
                    StructureElement = structureElement.ToBaseEnum(),
                    Count = count,
                    Converge = converge
                };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct call passes image, converted structure element, count, then converge. The
            // result core is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.UltimateErode(input.Core, structureElement.ToBaseEnum(), count, converge));
        }

        /// <summary>
        /// Divides objects into their areas of influence.
        /// </summary>
        /// <param name="input">Image on which to perform operation.</param>
        /// <param name="structureElement">Cross or square, 4, 8 or 24-neighborhood.</param>
        /// <param name="count">Number of repetitions of the function (only relevant when Converge is set to false).</param>
        /// <param name="converge">True, for endless repetition of the function.</param>
        /// <returns>Ultimate eroded image.</returns>
        public ZenImage UltimateErode(ZenImage input, ZenStructureElement structureElement, int count, bool converge)
        {
            // The four-argument form only fixes interactive to false. Its parameters keep the
            // count-before-converge order.
            return UltimateErode(input, structureElement, count, converge, false);
        }

        /// <summary>
        /// Divides objects into their areas of influence.
        /// </summary>
        /// <param name="input">Image on which to perform operation.</param>
        /// <returns>Ultimate eroded image.</returns>
        public ZenImage UltimateErode(ZenImage input)
        {
            // The image-only form goes through the overload below, which uses the last used
            // UltimateErode settings.
            return UltimateErode(input, false);
        }

        /// <summary>
        /// Divides objects into their areas of influence.
        /// </summary>
        /// <param name="input">Image on which to perform operation.</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Ultimate eroded image.</returns>
        public ZenImage UltimateErode(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // A temporary UltimateErode object is filled with the stored settings and disposed
            // once the nested call returns.
            using (var function = new Zenlelio.Micro.Processing.UltimateErode())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The stored structure element comes back in the processing enumeration and is
                // converted with ToScriptingEnum. Count and converge are then passed in this
                // method's order, count first.
                return UltimateErode(input, function.StructureElement.ToScriptingEnum(), function.Count, function.Converge, interactive);
            }
        }

        /// <summary>
        /// Calculates the XOR combination of two images.
        /// </summary>
        /// <param name="input1">First image</param>
        /// <param name="input2">Second image</param>
        /// <returns>Combined image.</returns>
        public ZenImage Xor(ZenImage input1, ZenImage input2)
        {
            // This non-interactive shortcut for Xor forwards with interactive false.
            return Xor(input1, input2, false);
        }

        /// <summary>
        /// Calculates the XOR combination of two images.
        /// </summary>
        /// <param name="input1">First image</param>
        /// <param name="input2">Second image</param>
        /// <param name="interactive">Mode of execution is user interactive, with pause at the end for previewing.</param>
        /// <returns>Combined image.</returns>
        public ZenImage Xor(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Both inputs are checked before either Core is read, first input1 and then input2.
            if (input1 == null)
            {
                throw new ArgumentNullException("input1");
            }
            if (input2 == null)
            {
                throw new ArgumentNullException("input2");
            }

            // Interactive Xor sets the two images as Input and Input2 and returns the ZenImage
            // from InteractiveFunctionExecute directly.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Xor function = new Zenlelio.Micro.Processing.Xor
                                                  {
                                                      Input = input1.Core,
                                                      Input2 = input2.Core,
                                                  };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            
            // The direct Xor result core is wrapped in a new ZenImage.
            return new ZenImage(ZenProcessing.ProcessingCore.Xor(input1.Core, input2.Core));
        }
    }
}
