/*
 * Runs a 3D image operation, an IExecute3d, on one block of a larger volume and adapts the input
 * pixel type to what the operation accepts. Execute reads the first input's pixel type. If the
 * executer refuses it, Execute walks a fixed preference list for that type. A match either
 * substitutes another whole-image type, which the first input is converted to while loading, or
 * routes through IterateOverBgrChannels or IterateOverComplexChannels. Those helpers split colour
 * or complex data into separate images, run the executer once per image and recombine the results.
 * Each path that runs Execute3d first calls PreExecute3d, takes boxes and border from BlockData
 * and input/output counts from the SharedContext3d. Temporary images are disposed, while output
 * images go to the caller except on failure, when they are disposed before the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Holds no fields, so all state comes from the BlockData and executer passed to each call.
    /// </summary>
    internal static class Image3dProcessor
    {
        /// <summary>
        /// Processes one block and returns one Image3d per declared output. It returns null when no
        /// outputs are declared, or an empty array when a channel helper ran with no outputs.
        /// inputImageAccessors is indexed in step with sharedContext.Inputs, and a null entry
        /// leaves the matching input image created but not loaded.
        /// </summary>
        public static Image3d[] Execute(ImageAccessor[] inputImageAccessors, BlockData blockData, IExecute3d executer)
        {
            // Stays null until a channel-iteration helper produces the result; the test after the
            // switch uses that to skip the whole-image path.
            Image3d[] outputs = null;

            // The cast requires SharedContext to be a SharedContext3d; any other type throws
            // InvalidCastException before any image is touched.
            SharedContext3d sharedContext = (SharedContext3d)blockData.SharedContext;
            // A null Inputs or Outputs array counts as zero, which selects the output-only branch
            // below or makes the method return null without running the executer.
            Int32 inputCount = sharedContext.Inputs != null ? sharedContext.Inputs.Length : 0;
            Int32 outputCount = sharedContext.Outputs != null ? sharedContext.Outputs.Length : 0;

            try
            {
                if (inputCount > 0)
                {
                    // Only the first input's pixel type steers the choice below; further inputs
                    // are loaded in their own types, as the i == 0 tests during loading show.
                    PixelType pixelType = inputImageAccessors[0].PixelType;

                    // Defaults to the input's own type. The switch replaces it only when the
                    // executer refuses that type. If the value is unchanged and still refused, the
                    // exception further down is raised.
                    PixelType executerPixelType = pixelType;

                    if (!executer.SupportsInputPixelType(pixelType))
                    {
                        // Each case tries candidates in a fixed order, and the break inside each
                        // if leaves the switch, so the first candidate the executer accepts wins.
                        // For example, a Gray8 input with an executer that accepts Gray32Float and
                        // Bgr24 but not Gray16 ends with Gray32Float, and the first input is
                        // converted to it while loading. Pixel types without a case leave
                        // executerPixelType unchanged.
                        switch (pixelType)
                        {
                            case PixelType.Gray8:
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    executerPixelType = PixelType.Gray16;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    executerPixelType = PixelType.Gray32Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    executerPixelType = PixelType.Gray64ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                break;
                            // For Gray16 the other float, colour and complex types are tried
                            // before the narrower Gray8 and Bgr24.
                            case PixelType.Gray16:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    executerPixelType = PixelType.Gray32Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    executerPixelType = PixelType.Gray64ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    executerPixelType = PixelType.Gray8;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                break;
                            case PixelType.Gray32Float:
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    executerPixelType = PixelType.Gray64ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    executerPixelType = PixelType.Gray16;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    executerPixelType = PixelType.Gray8;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                break;
                            // For complex grey data, an executer that takes Gray32Float is run
                            // separately on the real and imaginary planes and the results are
                            // recombined, instead of converting the whole image.
                            case PixelType.Gray64ComplexFloat:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    outputs = IterateOverComplexChannels(inputImageAccessors, blockData, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    executerPixelType = PixelType.Gray16;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    executerPixelType = PixelType.Gray8;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                break;
                            // Colour cases mix two strategies: some candidates substitute a whole
                            // colour type, others run the executer per channel through
                            // IterateOverBgrChannels. The argument is the colour type each input
                            // is loaded as (Bgr24 for a Gray8 executer, Bgr48 for Gray16) or, for
                            // float and complex grey executers, the grey type itself. Example: a
                            // Bgr24 input with an executer accepting only Gray16 and Bgr96Float
                            // fails Gray8 and Bgr48, matches Gray16, and each input is loaded as
                            // Bgr48 before splitting.
                            case PixelType.Bgr24:
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr24, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr48, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray32Float, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray64ComplexFloat, executer);
                                    break;
                                }
                                break;
                            // Bgr48 prefers per-channel Gray16, then the float and complex types,
                            // and only after those Bgr24 or per-channel Gray8 on a Bgr24 copy.
                            case PixelType.Bgr48:
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr48, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray32Float, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray64ComplexFloat, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr24, executer);
                                    break;
                                }
                                break;
                            // Bgr96Float follows the same pattern: per-channel Gray32Float first,
                            // then the complex types, then Bgr48 and Bgr24, each paired with its
                            // per-channel grey alternative.
                            case PixelType.Bgr96Float:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray32Float, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                {
                                    executerPixelType = PixelType.Bgr192ComplexFloat;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray64ComplexFloat, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr48, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr24, executer);
                                    break;
                                }
                                break;
                            // Bgr192ComplexFloat prefers per-channel complex grey. The Gray32Float
                            // candidate passes Gray32Float, which IterateOverBgrChannels detects
                            // and answers by splitting each channel again into real and imaginary
                            // planes.
                            case PixelType.Bgr192ComplexFloat:
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray64ComplexFloat, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                {
                                    executerPixelType = PixelType.Bgr96Float;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Gray32Float, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                {
                                    executerPixelType = PixelType.Bgr48;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr48, executer);
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                {
                                    executerPixelType = PixelType.Bgr24;
                                    break;
                                }
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                {
                                    outputs = IterateOverBgrChannels(inputImageAccessors, blockData, PixelType.Bgr24, executer);
                                    break;
                                }
                                break;
                        }
                    }

                    // Reached when no per-channel helper ran. executerPixelType is then either the
                    // original type accepted by the executer, a substitute found above, or an
                    // unaccepted type that leads to the exception.
                    if (outputs == null)
                    {
                        if (executer.SupportsInputPixelType(executerPixelType))
                        {
                            // Input and output wrappers are created up front with the shared
                            // ApplyDataInit setting, so the finally below can dispose the inputs
                            // however far loading gets.
                            Image3d[] inputs = new Image3d[inputCount];
                            for (Int32 i = 0; i < inputCount; i++)
                            {
                                inputs[i] = new Image3d(sharedContext.ApplyDataInit);
                            }

                            if (outputCount > 0)
                            {
                                outputs = new Image3d[outputCount];
                                for (Int32 i = 0; i < outputCount; i++)
                                {
                                    outputs[i] = new Image3d(sharedContext.ApplyDataInit);
                                }
                            }

                            try
                            {
                                // PreExecute3d runs before any input is loaded, including the
                                // empty-input-box branch, where Execute3d is then not called.
                                executer.PreExecute3d(blockData.BlockContext);

                                Int32 width = blockData.BlockContext.OutputBox.Width;
                                Int32 height = blockData.BlockContext.OutputBox.Height;
                                Int32 depth = blockData.BlockContext.OutputBox.Depth;

                                // The branches are tested in order. Two non-empty boxes run the
                                // executer normally. An empty input box with a non-empty output
                                // box yields cleared outputs. The later branches are reached only
                                // when the output box is empty.
                                if (!blockData.BlockContext.InputBox.IsEmpty && !blockData.BlockContext.OutputBox.IsEmpty)
                                {
                                    for (Int32 i = 0; i < inputCount; i++)
                                    {
                                        if (inputImageAccessors[i] != null)
                                        {
                                            // The border from BlockData is loaded around the input
                                            // box; only input 0 is converted to executerPixelType.
                                            inputs[i].InitializeFrom(
                                                inputImageAccessors[i],
                                                blockData.BlockContext.InputBox,
                                                blockData.Border3d,
                                                Image3dInitializeModes.All,
                                                sharedContext.ThirdDimension,
                                                i == 0 ? executerPixelType : inputImageAccessors[i].PixelType);
                                        }
                                    }

                                    // Outputs are shaped from inputs[0] in Extent mode instead of
                                    // from the width, height and depth read above.
                                    for (Int32 i = 0; i < outputCount; i++)
                                    {
                                        if (inputCount > 0)
                                        {
                                            if (outputs != null)
                                                outputs[i].InitializeFrom(inputs[0], Image3dInitializeModes.Extent);
                                        }
                                        else
                                        {
                                            if (outputs != null)
                                                outputs[i].Initialize(width, height, depth, executerPixelType, Image3dBorder.Empty);
                                        }
                                    }

                                    // Results come back only through the output images passed in;
                                    // this same outputs array is what the method returns.
                                    executer.Execute3d(inputs, outputs, blockData.BlockContext);
                                }
                                else if (!blockData.BlockContext.OutputBox.IsEmpty)
                                {
                                    // Nothing is read from the inputs here. Each output is sized
                                    // to the output box in the pixel type of its declared output
                                    // and cleared, and the executer is not run.
                                    for (Int32 i = 0; i < outputCount; i++)
                                    {
                                        if (outputs != null)
                                        {
                                            if (sharedContext.Outputs != null)
                                                outputs[i].Initialize(width, height, depth, sharedContext.Outputs[i].PixelType, Image3dBorder.Empty);
                                            outputs[i].Clear();
                                        }
                                    }
                                }
                                else if (outputCount == 0)
                                {
                                    for (Int32 i = 0; i < inputCount; i++)
                                    {
                                        if (inputImageAccessors[i] != null)
                                        {
                                            inputs[i].InitializeFrom(
                                                inputImageAccessors[i],
                                                blockData.BlockContext.InputBox,
                                                blockData.Border3d,
                                                Image3dInitializeModes.All,
                                                sharedContext.ThirdDimension,
                                                i == 0 ? executerPixelType : inputImageAccessors[i].PixelType);
                                        }
                                    }

                                    executer.Execute3d(inputs, null, blockData.BlockContext);
                                }
                                else if (inputCount == 0)
                                {
                                    // Sizes each output from the output-box dimensions in
                                    // executerPixelType and runs the executer with no inputs.
                                    for (Int32 i = 0; i < outputCount; i++)
                                    {
                                        if (outputs != null)
                                            outputs[i].Initialize(width, height, depth, executerPixelType, Image3dBorder.Empty);
                                    }

                                    executer.Execute3d(null, outputs, blockData.BlockContext);
                                }
                            }
                            finally
                            {
                                // Inputs belong to this method and are disposed on every exit;
                                // outputs are left for the caller or the outer catch.
                                inputs.DisposeAll();
                            }
                        }
                        else
                        {
                            // Builds the exception from sharedContext.Executer's text and the
                            // rejected executerPixelType.
                            throw ProcessingExceptionHelper.UnsupportedInputPixelType(sharedContext.Executer.ToString(), executerPixelType, 0, null);
                        }
                    }
                }
                else if (outputCount > 0)
                {
                    // Output-only operation: each output is shaped in Extent mode from its
                    // declared output accessor over the output box, with no border, in that
                    // accessor's own pixel type. A null declared output leaves that image created
                    // but not shaped.
                    outputs = new Image3d[outputCount];
                    for (Int32 i = 0; i < outputCount; i++)
                    {
                        outputs[i] = new Image3d(sharedContext.ApplyDataInit);
                        if (sharedContext.Outputs != null && sharedContext.Outputs[i] != null)
                        {
                            outputs[i].InitializeFrom(
                                sharedContext.Outputs[i],
                                blockData.BlockContext.OutputBox,
                                Image3dBorder.Empty,
                                Image3dInitializeModes.Extent,
                                sharedContext.ThirdDimension,
                                sharedContext.Outputs[i].PixelType);
                        }
                    }

                    // PreExecute3d runs first here as well, then Execute3d with a null inputs
                    // array.
                    executer.PreExecute3d(blockData.BlockContext);
                    executer.Execute3d(null, outputs, blockData.BlockContext);
                }
            }
            catch
            {
                // Any failure disposes the outputs already created, so the caller never receives
                // partly built images; the exception is then rethrown unchanged.
                if (outputs != null)
                    outputs.DisposeAll();
                throw;
            }

            return outputs;
        }

        /// <summary>
        /// Single-input, single-output form. It runs only when the shared context declares exactly
        /// one input and one output. Otherwise it returns null without calling the executer.
        /// </summary>
        public static Image3d Execute(ImageAccessor inputImageAccessor, BlockData blockData, IExecute3d executer)
        {
            SharedContext3d sharedContext = (SharedContext3d)blockData.SharedContext;
            Int32 inputCount = sharedContext.Inputs != null ? sharedContext.Inputs.Length : 0;
            Int32 outputCount = sharedContext.Outputs != null ? sharedContext.Outputs.Length : 0;

            if (inputCount == 1 && outputCount == 1)
            {
                Image3d[] outputs = Execute(new[] {inputImageAccessor}, blockData, executer);
                return outputs[0];
            }
            return null;
        }

        /// <summary>
        /// Runs a grey-level executer on each colour channel separately. Inputs are loaded with the
        /// block border, colour inputs are split into three channel images, and grey inputs are
        /// reused unchanged for all three passes. The executer runs once per channel into empty
        /// output images created here, then CombineChannels merges each output triple into one
        /// colour image. bgrPixelType is the colour type inputs are converted to, except
        /// Gray32Float and Gray64ComplexFloat, which keep each input's own type and name the grey
        /// type the split should produce.
        /// </summary>
        private static Image3d[] IterateOverBgrChannels(IList<ImageAccessor> imageAccessors, BlockData blockData, PixelType bgrPixelType, IExecute3d executer)
        {
            SharedContext3d sharedContext = (SharedContext3d)blockData.SharedContext;
            Int32 inputCount = sharedContext.Inputs != null ? sharedContext.Inputs.Length : 0;
            Int32 outputCount = sharedContext.Outputs != null ? sharedContext.Outputs.Length : 0;

            // Per-input arrays indexed like imageAccessors; a null accessor leaves all four slots
            // for that index null.
            Image3d[] bgrs = new Image3d[inputCount];
            Image3d[] blues = new Image3d[inputCount];
            Image3d[] greens = new Image3d[inputCount];
            Image3d[] reds = new Image3d[inputCount];

            // Channel and final outputs are created before the try, so the catch and finally can
            // dispose them even when the executer fails part way.
            Image3d[] blueOutputs = new Image3d[outputCount];
            Image3d[] greenOutputs = new Image3d[outputCount];
            Image3d[] redOutputs = new Image3d[outputCount];
            Image3d[] outputs = new Image3d[outputCount];

            for (Int32 c = 0; c < outputCount; c++)
            {
                blueOutputs[c] = new Image3d();
                greenOutputs[c] = new Image3d();
                redOutputs[c] = new Image3d();
                outputs[c] = new Image3d();
            }

            try
            {
                BlockContext blockContext = blockData.BlockContext;
                Image3dBorder border = blockData.Border3d;

                executer.PreExecute3d(blockContext);

                SplitChannels splitChannels = new SplitChannels();

                for (Int32 i = 0; i < inputCount; i++)
                {
                    if (imageAccessors[i] != null)
                    {
                        bgrs[i] = new Image3d();
                        // For float and complex grey targets, the input keeps its stored type and
                        // the grey type reaches only the split. Otherwise, the input is converted
                        // to the colour type while loading.
                        if (bgrPixelType == PixelType.Gray32Float || bgrPixelType == PixelType.Gray64ComplexFloat)
                        {
                            bgrs[i].InitializeFrom(
                                imageAccessors[i],
                                blockContext.InputBox,
                                border,
                                Image3dInitializeModes.All,
                                sharedContext.ThirdDimension,
                                imageAccessors[i].PixelType);
                        }
                        else
                        {
                            bgrs[i].InitializeFrom(
                                imageAccessors[i],
                                blockContext.InputBox,
                                border,
                                Image3dInitializeModes.All,
                                sharedContext.ThirdDimension,
                                bgrPixelType);
                        }

                        // Only colour images are split. The loaded colour image is disposed right
                        // after splitting, since only its channels are used afterwards.
                        if (bgrs[i].PixelType.GetIsColor())
                        {
                            blues[i] = new Image3d();
                            greens[i] = new Image3d();
                            reds[i] = new Image3d();

                            // Normally the split uses bgrPixelType. A complex colour input under a
                            // Gray32Float executer is split into Gray64ComplexFloat channels
                            // instead, keeping the real and imaginary parts for the second split
                            // below. Inputs after the first whose component type differs from
                            // bgrPixelType and that are not complex pass their own pixel type.
                            // Example: Gray32Float with input 0 of Bgr192ComplexFloat splits into
                            // Gray64ComplexFloat channels.
                            PixelType pixelType = bgrPixelType == PixelType.Gray32Float && bgrs[i].PixelType == PixelType.Bgr192ComplexFloat ? PixelType.Gray64ComplexFloat : bgrPixelType;
                            if (i > 0 && bgrPixelType != bgrs[i].PixelType.GetComponentPixelType() && !bgrs[i].PixelType.IsComplex())
                            {
                                pixelType = bgrs[i].PixelType;
                            }

                            splitChannels.Execute(bgrs[i], blues[i], greens[i], reds[i], pixelType);
                            bgrs[i].Dispose();
                        }
                        else
                        {
                            // A grey input sits in all three channel arrays as the same object as
                            // bgrs[i], which DisposeIfSplit relies on to leave it alone between
                            // passes.
                            blues[i] = bgrs[i];
                            greens[i] = bgrs[i];
                            reds[i] = bgrs[i];
                        }
                    }
                }

                // A complex colour input under a Gray32Float executer needs a second split. Each
                // channel array goes through the complex overload, which runs the executer on the
                // real and imaginary planes and recombines them into that channel's outputs. Only
                // input 0's type decides this.
                if (bgrPixelType == PixelType.Gray32Float && bgrs[0].PixelType == PixelType.Bgr192ComplexFloat)
                {
                    IterateOverComplexChannels(blues, blueOutputs, blockData, executer);
                    DisposeIfSplit(blues, bgrs);
                    IterateOverComplexChannels(greens, greenOutputs, blockData, executer);
                    DisposeIfSplit(greens, bgrs);
                    IterateOverComplexChannels(reds, redOutputs, blockData, executer);
                    DisposeIfSplit(reds, bgrs);
                }
                else
                {
                    // Channels run in blue, green, red order. Each channel's split images are
                    // freed right after its pass, while shared grey inputs stay for the following
                    // passes.
                    executer.Execute3d(blues, blueOutputs, blockContext);
                    DisposeIfSplit(blues, bgrs);

                    executer.Execute3d(greens, greenOutputs, blockContext);
                    DisposeIfSplit(greens, bgrs);

                    executer.Execute3d(reds, redOutputs, blockContext);
                    DisposeIfSplit(reds, bgrs);
                }

                // Disposes the loaded originals; colour originals were already disposed after
                // splitting, so this mainly releases grey inputs shared by all three passes.
                bgrs.DisposeAll();

                CombineChannels combineChannels = new CombineChannels();
                for (Int32 c = 0; c < outputCount; c++)
                {
                    // The combined type follows from the pixel type the executer produced in the
                    // blue output, mapped through GetColorPixelType, not from the input type.
                    PixelType bgrPixelType1 = blueOutputs[c].PixelType.GetColorPixelType();
                    combineChannels.Execute(blueOutputs[c], greenOutputs[c], redOutputs[c], outputs[c], bgrPixelType1);

                    // Channel outputs are freed once merged; only outputs[c] leaves this method.
                    blueOutputs[c].Dispose();
                    greenOutputs[c].Dispose();
                    redOutputs[c].Dispose();
                }
            }
            catch
            {
                // On failure the combined outputs are disposed and the exception rethrown; the
                // finally disposes every intermediate array on every exit.
                outputs.DisposeAll();
                throw;
            }
            finally
            {
                bgrs.DisposeAll();
                blues.DisposeAll();
                greens.DisposeAll();
                reds.DisposeAll();
                blueOutputs.DisposeAll();
                greenOutputs.DisposeAll();
                redOutputs.DisposeAll();
            }

            return outputs;
        }

        /// <summary>
        /// Disposes each entry of color that is a different object from the entry at the same index
        /// in bgr, so images shared by both lists, the unsplit inputs, survive. bgr needs at least
        /// color.Count entries, and two null entries at the same index count as equal and are
        /// skipped.
        /// </summary>
        private static void DisposeIfSplit(IList<IDisposable> color, IList<IDisposable> bgr)
        {
            for (Int32 c = 0; c < color.Count; c++)
            {
                if (!ReferenceEquals(color[c], bgr[c]))
                    color[c].Dispose();
            }
        }

        /// <summary>
        /// Loads every input with the block border, calls PreExecute3d and hands the loaded images
        /// to the Image3d[] overload, which fills the output images created here. Loaded inputs are
        /// always disposed and their slots cleared, while outputs are disposed only on failure.
        /// </summary>
        private static Image3d[] IterateOverComplexChannels(ImageAccessor[] imageAccessors, BlockData blockData, IExecute3d executer)
        {
            SharedContext3d sharedContext = (SharedContext3d)blockData.SharedContext;
            Int32 inputCount = sharedContext.Inputs != null ? sharedContext.Inputs.Length : 0;
            Int32 outputCount = sharedContext.Outputs != null ? sharedContext.Outputs.Length : 0;

            Image3d[] inputs = new Image3d[inputCount];
            Image3d[] outputs = new Image3d[outputCount];

            for (Int32 c = 0; c < inputCount; c++)
            {
                inputs[c] = new Image3d();
            }
            for (Int32 c = 0; c < outputCount; c++)
            {
                outputs[c] = new Image3d();
            }

            try
            {
                BlockContext blockContext = blockData.BlockContext;
                Image3dBorder border = blockData.Border3d;

                executer.PreExecute3d(blockContext);

                // Each input keeps its stored pixel type; no conversion toward a type the executer
                // accepts is made.
                for (Int32 c = 0; c < inputCount; c++)
                {
                    inputs[c].InitializeFrom(
                        imageAccessors[c],
                        blockContext.InputBox,
                        border,
                        Image3dInitializeModes.All,
                        sharedContext.ThirdDimension,
                        imageAccessors[c].PixelType);
                }

                IterateOverComplexChannels(inputs, outputs, blockData, executer);
            }
            catch
            {
                outputs.DisposeAll();
                throw;
            }
            finally
            {
                // Clearing each slot after disposal leaves the array holding no disposed images.
                for (Int32 c = 0; c < inputCount; c++)
                {
                    inputs[c].Dispose();
                    inputs[c] = null;
                }
            }

            return outputs;
        }

        /// <summary>
        /// Runs the executer twice, on the real and then the imaginary planes. Each
        /// Gray64ComplexFloat input is split into two images, any other input is used as is for
        /// both passes, and CombineChannels joins each pair of plane outputs into outputs[c]. It
        /// does not call PreExecute3d; both callers do that first. Example: one complex input and
        /// one Gray32Float input give realInputs {real part, float input} and imaginaryInputs
        /// {imaginary part, float input}.
        /// </summary>
        private static void IterateOverComplexChannels(Image3d[] inputs, Image3d[] outputs, BlockData blockData, IExecute3d executer)
        {
            Int32 inputCount = inputs != null ? inputs.Length : 0;
            Int32 outputCount = outputs != null ? outputs.Length : 0;

            Image3d[] realInputs = new Image3d[inputCount];
            Image3d[] imaginaryInputs = new Image3d[inputCount];
            Image3d[] realOutputs = new Image3d[outputCount];
            Image3d[] imaginaryOutputs = new Image3d[outputCount];

            // Plane outputs are handed to the executer empty and merged only after both passes.
            for (Int32 i = 0; i < outputCount; i++)
            {
                realOutputs[i] = new Image3d();
                imaginaryOutputs[i] = new Image3d();
            }

            try
            {
                BlockContext blockContext = blockData.BlockContext;
                SplitChannels splitChannels = new SplitChannels();

                for (Int32 c = 0; c < inputCount; c++)
                {
                    if (inputs != null && inputs[c].PixelType == PixelType.Gray64ComplexFloat)
                    {
                        realInputs[c] = new Image3d();
                        imaginaryInputs[c] = new Image3d();
                        splitChannels.Execute(inputs[c], realInputs[c], imaginaryInputs[c]);
                    }
                    else
                    {
                        if (inputs != null)
                        {
                            realInputs[c] = inputs[c];
                            imaginaryInputs[c] = inputs[c];
                        }
                    }
                }

                // The split planes of each pass are released straight after it; unsplit inputs are
                // the caller's objects and are left alone.
                executer.Execute3d(realInputs, realOutputs, blockContext);
                DisposeIfSplit(realInputs, inputs);

                executer.Execute3d(imaginaryInputs, imaginaryOutputs, blockContext);
                DisposeIfSplit(imaginaryInputs, inputs);

                // Plane outputs are disposed once merged into outputs[c]; outputs themselves
                // belong to the caller.
                for (Int32 c = 0; c < outputCount; c++)
                {
                    CombineChannels combineChannels = new CombineChannels();
                    if (outputs != null)
                    {
                        combineChannels.Execute(realOutputs[c], imaginaryOutputs[c], outputs[c]);
                    }

                    realOutputs[c].Dispose();
                    imaginaryOutputs[c].Dispose();
                }
            }
            finally
            {
                // Runs on every exit: split planes and plane outputs are disposed, while the
                // caller's inputs and outputs are not disposed here.
                DisposeIfSplit(realInputs, inputs);
                DisposeIfSplit(imaginaryInputs, inputs);

                realOutputs.DisposeAll();
                imaginaryOutputs.DisposeAll();
            }
        }
    }
}
