/*
 * Runs a 2D image operation over one tile and adapts the first input's pixel format to what the
 * executer accepts. Execute reads the input and output counts from the tile's SharedContext2d. For
 * the first input it picks either a supported substitute pixel type or a per-channel route, loads
 * the input rectangle plus border into Image2d buffers, sizes the outputs, and calls PreExecute2d
 * before Execute2d. The BGR route splits colour inputs into three planes and the complex route
 * splits complex inputs into two; each runs the executer once per plane and recombines the plane
 * results into one image per context output. The caller owns the returned images, and each method
 * that creates outputs disposes them if an exception escapes.
 */
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Internal
{
    internal static class Image2dProcessor
    {
        /// <summary>
        /// Returns one image per context output. It returns null when the context has inputs but no
        /// outputs, or has neither. When the first input's type is unsupported and no substitute
        /// fits, it throws before any buffer is allocated.
        /// </summary>
        public static Image2d[] Execute(ImageAccessor[] inputImageAccessors, TileData tileData, IExecute2d executer)
        {
            // This is an 'as' cast, so a shared context of another type yields null, and the count
            // line below then throws a NullReferenceException.
            SharedContext2d context = tileData.SharedContext as SharedContext2d;
            // The counts come from the context, not from the accessor array, so the accessor array
            // must hold at least inputCount entries because it is indexed up to that count.
            int inputCount = context.Inputs != null ? context.Inputs.Length : 0, outputCount = context.Outputs != null ? context.Outputs.Length : 0;

            Image2d[] outputs = null;

            try
            {
                if (inputCount > 0)
                {
                    // pixelType starts as the first input's own type. Only input 0 is ever loaded
                    // at a substitute type; every other input keeps its accessor's pixel type.
                    PixelType inputPixelType = inputImageAccessors[0].PixelType, pixelType = inputPixelType;

                    // Each switch arm tries the alternatives in a fixed preference order, and the
                    // first supported one wins. A hit either sets pixelType or fills outputs
                    // through a per-channel route. A miss, or a type with no arm, leaves pixelType
                    // unchanged, so the support check further down throws.
                    if (!executer.SupportsInputPixelType(inputPixelType))
                    {
                        switch (inputPixelType)
                        {
                            // Gray8 first widens to deeper gray types, then to colour types and
                            // finally to complex types.
                            case PixelType.Gray8:
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    pixelType = PixelType.Gray16;
                                else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    pixelType = PixelType.Gray32Float;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    pixelType = PixelType.Gray64ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                break;

                            // Example: a Gray16 input with an executer that supports only Bgr48
                            // and Gray8. Gray32Float is rejected and Bgr48 matches, so pixelType
                            // becomes Bgr48 and the Gray8 option is never reached.
                            case PixelType.Gray16:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    pixelType = PixelType.Gray32Float;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    pixelType = PixelType.Gray64ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    pixelType = PixelType.Gray8;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;

                                break;

                            // Gray32Float prefers float colour and complex types before it narrows
                            // to integer gray or colour types.
                            case PixelType.Gray32Float:
                                if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    pixelType = PixelType.Gray64ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    pixelType = PixelType.Gray16;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    pixelType = PixelType.Gray8;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;

                                break;

                            // When Gray32Float is supported, the complex input is not converted.
                            // It is split into two real-valued planes, the executer runs once per
                            // plane, and the two results are recombined.
                            case PixelType.Gray64ComplexFloat:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverComplexChannels(inputImageAccessors, tileData, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    pixelType = PixelType.Gray16;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    pixelType = PixelType.Gray8;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                break;

                            // For colour input, a supported gray type selects the per-channel
                            // route. With Gray8 the input is loaded as Bgr24 and split, with
                            // Gray16 it is loaded as Bgr48, and with the float and complex gray
                            // types it keeps its own type before splitting. Example: if only
                            // Gray16 is supported, Gray8, Bgra32 and Bgr48 fail, so the input goes
                            // through IterateOverBgrChannels at Bgr48.
                            case PixelType.Bgr24:
                                if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr24, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgra32))
                                    pixelType = PixelType.Bgra32;
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr48, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray32Float, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray64ComplexFloat, executer);
                                break;

                            // Bgra32 prefers dropping to Bgr24 over any per-channel run. Example:
                            // if only Gray16 is supported, Bgr24, Gray8 and Bgr48 fail, and the
                            // input is converted to Bgr48 and processed as three planes.
                            case PixelType.Bgra32:
                                if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr24, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr48, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray32Float, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray64ComplexFloat, executer);
                                break;

                            // Bgr48 first tries a 16-bit per-channel run, then float and complex
                            // types, and narrows to 8-bit only as a last resort.
                            case PixelType.Bgr48:
                                if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr48, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray32Float, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray64ComplexFloat, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr24, executer);
                                break;

                            // Bgr96Float first tries a per-channel run on float planes, then
                            // complex types, and keeps narrowing to the lower integer depths.
                            case PixelType.Bgr96Float:
                                if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray32Float, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                                    pixelType = PixelType.Bgr192ComplexFloat;
                                else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray64ComplexFloat, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr48, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr24, executer);
                                break;

                            // For Bgr192ComplexFloat, the Gray32Float per-channel option is
                            // handled specially by the BGR route. Each complex colour plane is
                            // split again into two real-valued planes.
                            case PixelType.Bgr192ComplexFloat:
                                if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray64ComplexFloat, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                                    pixelType = PixelType.Bgr96Float;
                                else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Gray32Float, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                                    pixelType = PixelType.Bgr48;
                                else if (executer.SupportsInputPixelType(PixelType.Gray16))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr48, executer);
                                else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                                    pixelType = PixelType.Bgr24;
                                else if (executer.SupportsInputPixelType(PixelType.Gray8))
                                    outputs = IterateOverBgrChannels(inputImageAccessors, tileData, PixelType.Bgr24, executer);
                                break;
                        }
                    }

                    // A non-null outputs here means a per-channel route has already produced the
                    // final images, so the direct path is skipped entirely.
                    if (outputs == null)
                    {
                        // The error reports the executer, the type that would have been used and
                        // input index 0.
                        if (!executer.SupportsInputPixelType(pixelType))
                            throw ProcessingExceptionHelper.UnsupportedInputPixelType(executer.ToString(), pixelType, 0, null);

                        // Every input slot gets an Image2d before the try, so the finally below
                        // can dispose all of them, including slots whose accessor is null and
                        // which are never loaded.
                        Image2d[] inputs = new Image2d[inputCount];
                        for (int n = 0; n < inputCount; n++)
                        {
                            inputs[n] = new Image2d(context.ApplyDataInit);
                        }

                        // With no outputs in the context, outputs stays null and the executer
                        // receives null for its output array.
                        if (outputCount > 0)
                        {
                            outputs = new Image2d[outputCount];
                            for (int i = 0; i < outputCount; i++)
                                outputs[i] = new Image2d(context.ApplyDataInit);
                        }

                        try
                        {
                            // PreExecute2d runs once per tile before any pixel data is loaded.
                            executer.PreExecute2d(tileData.TileContext);

                            // Output sizes are read even on paths that do not use them, because
                            // the branches below share them.
                            int outputWidth = tileData.TileContext.OutputRect.Width;
                            int outputHeight = tileData.TileContext.OutputRect.Height;

                            // Both rectangles are non-empty: load the inputs, set up the outputs,
                            // then run the executer.
                            if (!tileData.TileContext.InputRect.IsEmpty && !tileData.TileContext.OutputRect.IsEmpty)
                            {
                                // When cancellation is pending the loop stops early, and later
                                // inputs stay unloaded. The executer call is then skipped because
                                // the flag is checked again before it.
                                for (int i = 0; i < inputCount && !executer.CancellationPending; i++)
                                {
                                    // A null accessor leaves its slot as an unloaded Image2d,
                                    // which is still passed to the executer.
                                    if (inputImageAccessors[i] != null)
                                        inputs[i].InitializeFrom(inputImageAccessors[i], tileData.TileContext.InputRect, tileData.Border2d, Image2dInitializeModes.All, i == 0 ? pixelType : inputImageAccessors[i].PixelType);
                                }

                                for (int i = 0; i < outputCount && !executer.CancellationPending; i++)
                                {
                                    if (inputCount > 0)
                                    {
                                        // Outputs take their setup from the first loaded input in
                                        // Extent mode rather than from OutputRect.
                                        if (outputs != null)
                                            outputs[i].InitializeFrom(inputs[0], Image2dInitializeModes.Extent);
                                    }
                                    else
                                    {
                                        if (outputs != null)
                                            outputs[i].Initialize(outputWidth, outputHeight, pixelType);
                                    }
                                }

                                if (!executer.CancellationPending)
                                    executer.Execute2d(inputs, outputs, tileData.TileContext);
                            }
                            else if (!tileData.TileContext.OutputRect.IsEmpty)
                            {
                                // The input rectangle is empty but the output rectangle is not.
                                // Outputs are created at OutputRect size with each context
                                // output's own pixel type and no border, then cleared, and the
                                // executer is not called.
                                for (int i = 0; i < outputCount && !executer.CancellationPending; i++)
                                {
                                    if (outputs != null)
                                    {
                                        if (context.Outputs != null)
                                            outputs[i].Initialize(outputWidth, outputHeight, context.Outputs[i].PixelType, Image2dBorder.Empty);
                                        outputs[i].Clear();
                                    }
                                }
                            }
                            else if (outputCount == 0)
                            {
                                // The output rectangle is empty and the context has no outputs, so
                                // the executer still runs on the loaded inputs, with null passed
                                // for outputs.
                                for (int i = 0; i < inputCount && !executer.CancellationPending; i++)
                                {
                                    if (inputImageAccessors[i] != null)
                                        inputs[i].InitializeFrom(inputImageAccessors[i], tileData.TileContext.InputRect, tileData.Border2d, Image2dInitializeModes.All, i == 0 ? pixelType : inputImageAccessors[i].PixelType);
                                }

                                if (!executer.CancellationPending)
                                    executer.Execute2d(inputs, null, tileData.TileContext);
                            }
                            else if (inputCount == 0)
                            {
                                for (int i = 0; i < outputCount && !executer.CancellationPending; i++)
                                {
                                    if (outputs != null)
                                        outputs[i].Initialize(outputWidth, outputHeight, pixelType);
                                }

                                if (!executer.CancellationPending)
                                    executer.Execute2d(null, outputs, tileData.TileContext);
                            }
                        }
                        finally
                        {
                            // Input buffers are released on every path, including exceptions.
                            // Outputs are not released here because they are returned.
                            inputs.DisposeAll();
                        }
                    }
                }
                else if (outputCount > 0)
                {
                    // With no inputs, each output is built from its context output descriptor over
                    // OutputRect.
                    outputs = new Image2d[outputCount];
                    // If cancellation becomes pending mid-loop, the later slots stay null and the
                    // executer is not called, so the returned array can contain nulls.
                    for (int i = 0; i < outputCount && !executer.CancellationPending; i++)
                    {
                        outputs[i] = new Image2d(context.ApplyDataInit);
                        // A null descriptor leaves its output as an empty Image2d.
                        if (context.Outputs != null && context.Outputs[i] != null)
                            outputs[i].InitializeFrom(context.Outputs[i], tileData.TileContext.OutputRect, Image2dBorder.Empty, Image2dInitializeModes.Extent, context.Outputs[i].PixelType);
                    }

                    if (!executer.CancellationPending)
                    {
                        // On this path PreExecute2d runs only after the outputs exist, and only
                        // when no cancellation is pending.
                        executer.PreExecute2d(tileData.TileContext);
                        executer.Execute2d(null, outputs, tileData.TileContext);
                    }
                }
            }
            catch
            {
                // Releases whatever outputs exist so far, whether from the direct path or a
                // channel route, then rethrows, so a caller never receives partly built images.
                if (outputs != null)
                    outputs.DisposeAll();
                throw;
            }

            return outputs;
        }

        /// <summary>
        /// A convenience overload for exactly one input and one output in the context. For any
        /// other count it returns null without calling the executer.
        /// </summary>
        public static Image2d Execute(ImageAccessor inputImageAccessor, TileData tileData, IExecute2d executer)
        {
            SharedContext2d context = tileData.SharedContext as SharedContext2d;
            int inputCount = context.Inputs != null ? context.Inputs.Length : 0, outputCount = context.Outputs != null ? context.Outputs.Length : 0;

            if (inputCount == 1 && outputCount == 1)
                return Execute(new ImageAccessor[] { inputImageAccessor }, tileData, executer)[0];

            return null;
        }

        /// <summary>
        /// Runs the executer once per colour plane and recombines the three results. bgrPixelType
        /// is the conversion target for Bgr24 and Bgr48 routes. For Gray32Float and
        /// Gray64ComplexFloat it names the plane type, and the input keeps its own type.
        /// </summary>
        private static Image2d[] IterateOverBgrChannels(ImageAccessor[] imageAccessors, TileData tileData, PixelType bgrPixelType, IExecute2d executer)
        {
            SharedContext2d context = tileData.SharedContext as SharedContext2d;
            int inputCount = context.Inputs != null ? context.Inputs.Length : 0, outputCount = context.Outputs != null ? context.Outputs.Length : 0;

            // tmpOutputs holds each loaded input before splitting. split1 to split3 hold the
            // per-plane inputs, and tmpOutputs1 to tmpOutputs3 hold the executer's per-plane
            // results.
            Image2d[] tmpOutputs = new Image2d[inputCount];
            Image2d[] split1 = new Image2d[inputCount], split2 = new Image2d[inputCount], split3 = new Image2d[inputCount];
            Image2d[] tmpOutputs1 = new Image2d[outputCount], tmpOutputs2 = new Image2d[outputCount], tmpOutputs3 = new Image2d[outputCount];
            Image2d[] outputs = new Image2d[outputCount];
            // Output-side buffers are created up front. Input-side buffers are created only for
            // non-null accessors.
            for (int i = 0; i < outputCount; i++)
            {
                tmpOutputs1[i] = new Image2d();
                tmpOutputs2[i] = new Image2d();
                tmpOutputs3[i] = new Image2d();
                outputs[i] = new Image2d();
            }

            try
            {
                TileContext tileContext = tileData.TileContext;
                Image2dBorder border = tileData.Border2d;

                // PreExecute2d runs once, although Execute2d runs three or more times below.
                executer.PreExecute2d(tileContext);

                SplitChannels split = new SplitChannels();

                for (int i = 0; i < inputCount; i++)
                {
                    if (imageAccessors[i] != null)
                    {
                        tmpOutputs[i] = new Image2d();

                        // Example: Bgra32 with a Bgr48 target is loaded as Bgr48 and then split.
                        // Bgr96Float with a Gray32Float target is loaded as Bgr96Float and split
                        // directly.
                        if (bgrPixelType == PixelType.Gray32Float || bgrPixelType == PixelType.Gray64ComplexFloat)
                            tmpOutputs[i].InitializeFrom(imageAccessors[i], tileContext.InputRect, border, Image2dInitializeModes.All, imageAccessors[i].PixelType);
                        else
                            tmpOutputs[i].InitializeFrom(imageAccessors[i], tileContext.InputRect, border, Image2dInitializeModes.All, bgrPixelType);

                        // Colour inputs are split into three planes. A gray input is reused
                        // unchanged as all three planes.
                        if (tmpOutputs[i].PixelType.GetIsColor())
                        {
                            split1[i] = new Image2d();
                            split2[i] = new Image2d();
                            split3[i] = new Image2d();

                            // A complex colour source with a Gray32Float target is split into
                            // complex planes, which the complex route later splits again into two
                            // real planes each.
                            PixelType availablePixelType = bgrPixelType == PixelType.Gray32Float && tmpOutputs[i].PixelType == PixelType.Bgr192ComplexFloat ? PixelType.Gray64ComplexFloat : bgrPixelType;

                            // A secondary input whose component type differs from the target and
                            // that is not complex passes its own pixel type to the split instead
                            // of the target.
                            if (i > 0 && bgrPixelType != tmpOutputs[i].PixelType.GetComponentPixelType() && !tmpOutputs[i].PixelType.IsComplex())
                                availablePixelType = tmpOutputs[i].PixelType;

                            split.Execute(tmpOutputs[i], split1[i], split2[i], split3[i], availablePixelType);
                            // The loaded colour image is freed once it has been split. Its
                            // reference stays in tmpOutputs so DisposeIfSplit can tell split
                            // planes apart from shared ones.
                            tmpOutputs[i].Dispose();
                        }
                        else
                        {
                            // The same gray image serves all three passes, so DisposeIfSplit skips
                            // it and the later DisposeAll on tmpOutputs releases it.
                            split1[i] = tmpOutputs[i];
                            split2[i] = tmpOutputs[i];
                            split3[i] = tmpOutputs[i];
                        }
                    }
                }

                // The complex colour case needs two levels of splitting. Each complex plane runs
                // through IterateOverComplexChannels, which calls the executer twice and
                // recombines the real parts into that plane's result.
                if (bgrPixelType == PixelType.Gray32Float && tmpOutputs[0].PixelType == PixelType.Bgr192ComplexFloat)
                {
                    IterateOverComplexChannels(split1, tmpOutputs1, tileData, executer);
                    // Each plane set is freed as soon as its pass ends, so at most one pass's
                    // split planes are alive together with the results.
                    DisposeIfSplit(split1, tmpOutputs);
                    IterateOverComplexChannels(split2, tmpOutputs2, tileData, executer);
                    DisposeIfSplit(split2, tmpOutputs);
                    IterateOverComplexChannels(split3, tmpOutputs3, tileData, executer);
                    DisposeIfSplit(split3, tmpOutputs);
                }
                else
                {
                    // The three planes run independently, and each pass writes to its own result
                    // array.
                    executer.Execute2d(split1, tmpOutputs1, tileContext);
                    DisposeIfSplit(split1, tmpOutputs);
                    executer.Execute2d(split2, tmpOutputs2, tileContext);
                    DisposeIfSplit(split2, tmpOutputs);
                    executer.Execute2d(split3, tmpOutputs3, tileContext);
                    DisposeIfSplit(split3, tmpOutputs);
                }
                // Releases the gray inputs that were shared as planes. Colour inputs were already
                // released after splitting.
                tmpOutputs.DisposeAll();

                CombineChannels combine = new CombineChannels();

                for (int i = 0; i < outputCount; i++)
                {
                    // The combined type is the colour counterpart of the first plane result's
                    // type, so the output depth follows what the executer produced, not the
                    // input's type.
                    PixelType resultPixelType = tmpOutputs1[i].PixelType.GetColorPixelType();
                    combine.Execute(tmpOutputs1[i], tmpOutputs2[i], tmpOutputs3[i], outputs[i], resultPixelType);
                    // The per-plane results are freed right after each output is combined.
                    tmpOutputs1[i].Dispose();
                    tmpOutputs2[i].Dispose();
                    tmpOutputs3[i].Dispose();
                }
            }
            catch
            {
                // Releases the combined outputs on failure, then rethrows.
                outputs.DisposeAll();
                throw;
            }
            finally
            {
                // Releases every intermediate on both the success and the failure path.
                tmpOutputs.DisposeAll();
                split1.DisposeAll();
                split2.DisposeAll();
                split3.DisposeAll();
                tmpOutputs1.DisposeAll();
                tmpOutputs2.DisposeAll();
                tmpOutputs3.DisposeAll();
            }

            return outputs;
        }

        /// <summary>
        /// Disposes each entry of color that is not the same reference as the entry at the same
        /// index in bgr. Shared references and pairs of nulls are skipped. bgr must be at least as
        /// long as color.
        /// </summary>
        private static void DisposeIfSplit(IList<System.IDisposable> color, IList<System.IDisposable> bgr)
        {
            for (int i = 0; i < color.Count; i++)
            {
                if (color[i] != bgr[i])
                    color[i].Dispose();
            }
        }

        /// <summary>
        /// Loads every input at its own pixel type and calls PreExecute2d, then delegates the
        /// split, the two executer runs and the recombination to the image overload. Every accessor
        /// up to the context input count is dereferenced.
        /// </summary>
        private static Image2d[] IterateOverComplexChannels(ImageAccessor[] imageAccessors, TileData tileData, IExecute2d executer)
        {
            SharedContext2d context = tileData.SharedContext as SharedContext2d;
            int inputCount = context.Inputs != null ? context.Inputs.Length : 0;
            int outputCount = context.Outputs != null ? context.Outputs.Length : 0;

            Image2d[] inputs = new Image2d[inputCount];
            // These outputs are returned to the caller, who owns them unless an exception escapes.
            Image2d[] outputs = new Image2d[outputCount];
            for (int i = 0; i < inputCount; i++)
            {
                inputs[i] = new Image2d();
            }
            for (int i = 0; i < outputCount; i++)
            {
                outputs[i] = new Image2d();
            }

            try
            {
                TileContext tileContext = tileData.TileContext;
                Image2dBorder border = tileData.Border2d;

                executer.PreExecute2d(tileContext);

                for (int i = 0; i < inputCount; i++)
                {
                    inputs[i].InitializeFrom(imageAccessors[i], tileContext.InputRect, border, Image2dInitializeModes.All, imageAccessors[i].PixelType);
                }

                IterateOverComplexChannels(inputs, outputs, tileData, executer);
            }
            catch
            {
                outputs.DisposeAll();
                throw;
            }
            finally
            {
                // The loaded inputs are released and their slots nulled whether or not the
                // delegated run succeeded.
                for (int i = 0; i < inputCount; i++)
                {
                    inputs[i].Dispose();
                    inputs[i] = null;
                }
            }

            return outputs;
        }

        /// <summary>
        /// Splits each Gray64ComplexFloat input into two planes and runs the executer once per
        /// plane into caller-supplied outputs. Inputs of any other type are shared by both passes.
        /// It never calls PreExecute2d, so each caller must call it first.
        /// </summary>
        private static void IterateOverComplexChannels(Image2d[] inputs, Image2d[] outputs, TileData tileData, IExecute2d executer)
        {

            int inputCount = inputs != null ? inputs.Length : 0;
            int outputCount = outputs != null ? outputs.Length : 0;

            Image2d[] split1 = new Image2d[inputCount], split2 = new Image2d[inputCount];
            Image2d[] tmpOutputs1 = new Image2d[outputCount], tmpOutputs2 = new Image2d[outputCount];

            for (int i = 0; i < outputCount; i++)
            {
                tmpOutputs1[i] = new Image2d();
                tmpOutputs2[i] = new Image2d();
            }

            try
            {
                TileContext tileContext = tileData.TileContext;

                SplitChannels split = new SplitChannels();

                for (int i = 0; i < inputCount; i++)
                {
                    if (inputs != null && inputs[i].PixelType == PixelType.Gray64ComplexFloat)
                    {
                        split1[i] = new Image2d();
                        split2[i] = new Image2d();
                        // Without a pixel type argument, the split yields two planes from the
                        // complex image.
                        split.Execute(inputs[i], split1[i], split2[i]);
                    }
                    else
                    {
                        if (inputs != null)
                        {
                            split1[i] = inputs[i];
                            split2[i] = inputs[i];
                        }
                    }
                }

                // The first plane set runs through the executer and is freed before the second set
                // runs.
                executer.Execute2d(split1, tmpOutputs1, tileContext);
                DisposeIfSplit(split1, inputs);
                executer.Execute2d(split2, tmpOutputs2, tileContext);
                DisposeIfSplit(split2, inputs);

                for (int i = 0; i < outputCount; i++)
                {
                    // The two per-plane results are combined into the caller's output image at the
                    // same index, then freed.
                    CombineChannels combine = new CombineChannels();
                    if (outputs != null)
                        combine.Execute(tmpOutputs1[i], tmpOutputs2[i], outputs[i]);
                    tmpOutputs1[i].Dispose();
                    tmpOutputs2[i].Dispose();
                }
            }
            finally
            {
                // Covers an executer call that throws before the plane sets were freed inside the
                // try.
                DisposeIfSplit(split1, inputs);
                DisposeIfSplit(split2, inputs);
                tmpOutputs1.DisposeAll();
                tmpOutputs2.DisposeAll();
            }
        }
    }
}
