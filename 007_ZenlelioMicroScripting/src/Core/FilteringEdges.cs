/*
 * Runs edge filters on scripting images through three call styles that all end in ProcessingCore.
 * Every overload first rejects a null input image. The direct path converts scripting enumerations
 * to processing enumerations, calls a static ProcessingCore filter on the image's Core and wraps
 * the result in a new ZenImage. The interactive path fills a processing function object with the
 * input and parameters and returns whatever InteractiveFunctionExecute produces. The last-used
 * overloads fill a temporary function object through InitializeWithLastParameters, read its values
 * back into scripting types and delegate to the explicit overload. The class holds no fields, so
 * calls never share state here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Zenlelio.Micro.Acquisition;
using CyriTix;
using Zenlelio.Micro.Processing;
namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Deriving from StandardOleMarshalObject makes COM clients reach this object through the
    /// standard OLE marshaler instead of the free-threaded one, so cross-apartment calls are
    /// marshaled to the thread that created it.
    /// </summary>
    public class FilteringEdges: System.Runtime.InteropServices.StandardOleMarshalObject
    {
        /// <summary>
        /// Performs a GradientMax function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Yes to normalize the output</param>
        /// <param name="dimension3rd">Slice or Channel if 4D Image</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage GradientMax(ZenImage input, Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check runs before any function object is built, so a null image never
            // reaches ProcessingCore or the dialog.
            if (input == null)
                throw new ArgumentNullException("input");
            
            // The interactive branch builds a function object for the dialog instead of calling
            // the static filter, and never falls through to the direct call below.
            if (interactive)
            {
                // This function object is created only for the dialog; the caller's arguments
                // become its starting values.
                Zenlelio.Micro.Processing.GradientMax func = new Zenlelio.Micro.Processing.GradientMax();
                // Input is assigned before UpdateMetadata so that the metadata update sees the
                // image being filtered.
                func.Input = input.Core;
                // The explicit parameters are assigned after the metadata update, so the values
                // the caller passed are the ones the dialog shows.
                func.UpdateMetadata();
                // ZenFilteringMode goes through ScriptingEnumConverter, while the dimension on the
                // next line uses the generated converter; each scripting enum type has its own
                // converter.
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);

                // The dialog result is returned as is, without wrapping in a new ZenImage, because
                // InteractiveFunctionExecute already yields the scripting image type.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func);
            }
            
            
            // The direct path passes the image's Core and the converted enums to the static
            // filter, then wraps the core result in a fresh ZenImage for the script.
            return new ZenImage(ZenProcessing.ProcessingCore.GradientMax(input.Core, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }

        /// <summary>
        /// Run GradientMax filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage GradientMax(ZenImage input, Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Non-interactive shortcut: it forwards the same arguments with interactive set to
            // false, so only the direct ProcessingCore call runs.
            return GradientMax(input, normalization, dimension3rd, false);
        }
        
        /// <summary>
        /// Performs a GradientMax with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage GradientMax(ZenImage input)
        {
            // Chains to the last-parameters overload with the dialog off, so a script gets a
            // repeat of the previous settings without any UI.
            return GradientMax(input, false); 
        }

        /// <summary>
        /// Performs a GradientMax with last used parameters and shows interactive UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Show UI if true</param>
        public ZenImage GradientMax(ZenImage input, bool interactive)
        {
            
            // Checked here as well as in the explicit overload, so a null image fails before a
            // temporary function object is allocated.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary object only carries the remembered parameters; the filter itself runs
            // through the explicit overload.
            Zenlelio.Micro.Processing.GradientMax gradMax = new Zenlelio.Micro.Processing.GradientMax();
            try
            {
                gradMax.Input = input.Core;
                // Input is set first, then InitializeWithLastParameters overwrites the object's
                // parameter properties with the values stored from the previous GradientMax run.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(gradMax);
                // The processing normalization is mapped back to ZenFilteringMode by member name:
                // its ToString text is parsed as a scripting member. A base member with no
                // scripting member of the same name makes Enum.Parse throw ArgumentException.
                Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode norm = (Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode)Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode), gradMax.Normalization.ToString());
         
                // The recovered values feed the four-argument overload, so with interactive true
                // the dialog opens preset to the last settings and with false the filter runs
                // directly.
                return GradientMax(input, norm, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(gradMax.Dimension3rd), interactive); 
            }
            finally
            {
                // The finally block runs after the delegated call has returned its image, so the
                // temporary object stays alive through the whole filter run and is disposed even
                // when parsing or filtering throws.
                gradMax.Dispose();
            }
        }
        
        /// <summary>
        /// Performs a GradientSum function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Yes to normalize the output</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage GradientSum(ZenImage input, Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // A null input is rejected before either branch runs.
            if (input == null)
                throw new ArgumentNullException("input");
            // With interactive true, the filter runs through the dialog instead of the static
            // GradientSum call below.
            if (interactive)
            {
                // The caller's normalization and dimension are copied onto the new function object
                // so the dialog opens with them.
                Zenlelio.Micro.Processing.GradientSum func = new Zenlelio.Micro.Processing.GradientSum();
                func.Input = input.Core;
                func.UpdateMetadata();
                // ZenFilteringMode is converted with ScriptingEnumConverter, the same converter
                // the direct path below uses, so both paths receive identical processing values.
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                // The dialog returns the scripting image directly; this return skips the direct
                // filter call.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func); 
            }
            
            
            // The static GradientSum works on the core image and its result is wrapped in a new
            // ZenImage for the script.
            return new ZenImage(ZenProcessing.ProcessingCore.GradientSum(input.Core, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }

        /// <summary>
        /// Run GradientSum filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage GradientSum(ZenImage input, Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Calls the four-argument overload with interactive false, so only the direct
            // processing path runs.
            return GradientSum(input, normalization, dimension3rd, false); 
        }

        /// <summary>
        /// Performs a GradientSum with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage GradientSum(ZenImage input)
        {
            // Delegates to the last-parameters overload with the dialog turned off.
            return GradientSum(input, false); 
        }

        /// <summary>
        /// Performs a GradientSum with last used parameters and shows interactive UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Show UI if true</param>
        public ZenImage GradientSum(ZenImage input, bool interactive)
        {
            // The null check comes first so that no function object is created for a missing
            // image.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary GradientSum object only transports stored parameters and is disposed
            // in the finally block.
            Zenlelio.Micro.Processing.GradientSum gradSum = new Zenlelio.Micro.Processing.GradientSum();
            try
            {
                gradSum.Input = input.Core;
                // InitializeWithLastParameters loads the settings from the previous GradientSum
                // run into this object after its input is set.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(gradSum);
                // The mapping from base to scripting normalization goes by name through
                // Enum.Parse; a member name that exists only in the base enum throws
                // ArgumentException here, before any filtering.
                Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode norm = (Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode)Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode), gradSum.Normalization.ToString());
                // The dimension goes back through the generated converter, and the explicit
                // overload decides between dialog and direct run.
                return GradientSum(input, norm, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(gradSum.Dimension3rd), interactive);
            }
            finally
            {
                // Disposal happens after the delegated call returns or throws, never before the
                // filter has used the parameters.
                gradSum.Dispose();
            }
        }

        /// <summary>
        /// Performs a Highpass filter with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Normalziation mode.</param>
        /// <param name="count">Number of smoothing steps applied during the filter is processed.</param>
        /// <param name="kernelSize">Filter order</param>
        /// <param name="dimension3rd">Slice or Channel if 4D Image</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage Highpass(ZenImage input, Scripting.Enumerations.ZenNormalizeMode normalization, int count, int kernelSize, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // A null input throws ArgumentNullException before anything else happens.
            if (input == null)
                throw new ArgumentNullException("input");
            

            // In interactive mode all four parameters are preloaded into the dialog's function
            // object.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Highpass func = new Zenlelio.Micro.Processing.Highpass();
                func.Input = input.Core;
                // Metadata is refreshed from the newly assigned input before the parameters are
                // set, so the refresh happens before the caller's values are written.
                func.UpdateMetadata();
                // Highpass takes ZenNormalizeMode, not ZenFilteringMode, so the generated
                // converter handles normalization here as well as dimension.
                func.Normalization = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                // Count and KernelSize are copied unchanged; no range check is made in this class,
                // so zero or negative values reach the function object exactly as given.
                func.Count = count;
                func.KernelSize = kernelSize;
                // The dialog's result image is returned directly.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func);
            }
            
                       
            // Argument order for the core call is image, normalization, count, kernel size,
            // dimension; for example Highpass(img, mode, 2, 5, dim) sends Count 2 and KernelSize 5
            // unchanged.
            return new ZenImage(ZenProcessing.ProcessingCore.Highpass(input.Core, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization), count, kernelSize, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }
        
        /// <summary>
        /// Run Highpass filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalziation mode.</param>
        /// <param name="count">Number of smoothing steps applied during the filter is processed.</param>
        /// <param name="kernelSize">Filter order</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage Highpass(ZenImage input, Scripting.Enumerations.ZenNormalizeMode normalization, int count, int kernelSize, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards all five parameters with interactive false, so only the direct filter runs.
            return Highpass(input, normalization, count, kernelSize, dimension3rd, false); 
        }
        
        /// <summary>
        /// Performs a Highpass with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage Highpass(ZenImage input)
        {
            // Runs Highpass with the remembered parameters and no dialog.
            return Highpass(input, false); 
        }

        /// <summary>
        /// Performs a Highpass with last used parameters or shows interactive UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Shows UI if true</param>
        public ZenImage Highpass(ZenImage input, bool interactive)
        {
            // A null image fails here, before the temporary object is created.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary object exists only to hold the stored Highpass parameters long enough
            // to read them back.
            Zenlelio.Micro.Processing.Highpass highpass = new Zenlelio.Micro.Processing.Highpass();
            try
            {
                highpass.Input = input.Core;
                // After this call the object's Normalization, Count, KernelSize and Dimension3rd
                // hold the values from the last Highpass run.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(highpass);
                // Unlike the FilteringMode filters, normalization comes back through the generated
                // converter instead of name parsing, and Count and KernelSize pass as plain
                // integers; for example, a last run with Count 3 and KernelSize 7 repeats with 3
                // and 7.
                return Highpass(input, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(highpass.Normalization), highpass.Count, highpass.KernelSize, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(highpass.Dimension3rd), interactive);
            }
            finally
            {
                // Disposed after the delegated Highpass call has finished, whether it returned or
                // threw.
                highpass.Dispose();
            }
        }

        /// <summary>
        /// Performs a Laplace filter with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Yes to normalize the output</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage Laplace(ZenImage input, Scripting.Enumerations.ZenNormalizeMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // Rejects a null image before either branch runs.
            if (input == null)
                throw new ArgumentNullException("input");
         
            // The interactive branch loads the caller's normalization and dimension into a Laplace
            // function object for the dialog.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Laplace func = new Zenlelio.Micro.Processing.Laplace();
                func.Input = input.Core;
                // The metadata update follows the Input assignment and precedes the parameter
                // assignments, the same order used by the other dialog paths.
                func.UpdateMetadata();
                // Laplace takes ZenNormalizeMode, so normalization is converted with the generated
                // converter.
                func.Normalization = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func); 
            }
            // The direct path converts both enums the same way as the dialog path, calls the
            // static Laplace and wraps the core result.
            return new ZenImage(ZenProcessing.ProcessingCore.Laplace(input.Core, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }
        
        /// <summary>
        /// Run Laplace filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage Laplace(ZenImage input, Scripting.Enumerations.ZenNormalizeMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards to the interactive overload with the dialog off.
            return Laplace(input, normalization, dimension3rd, false); 
        }

        /// <summary>
        /// Performs a Laplace with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage Laplace(ZenImage input)
        {
            // Repeats the previous Laplace settings without showing the dialog.
            return Laplace(input, false); 
        }

        /// <summary>
        /// Performs a Laplace with last used parameters and shows UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Shows UI if true</param>
        public ZenImage Laplace(ZenImage input, bool interactive)
        {
            // Null input throws before the temporary object is created.
            if (input == null)
                throw new ArgumentNullException("input");

            // The temporary Laplace object only carries stored parameters and is disposed in
            // finally.
            Zenlelio.Micro.Processing.Laplace laplace = new Zenlelio.Micro.Processing.Laplace();
            try
            {
                laplace.Input = input.Core;
                // InitializeWithLastParameters fills Normalization and Dimension3rd from the
                // previous Laplace run.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(laplace);
                // Both values go back through the generated converter, with no string parsing,
                // because Laplace normalization is a NormalizeMode.
                return Laplace(input, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(laplace.Normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(laplace.Dimension3rd), interactive); 
            }
            finally
            {
                // Disposal runs after the delegated call completes or throws.
                laplace.Dispose();
            }
        }

        /// <summary>
        /// Performs a LocalVariance function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="kernelSize">Size of kernel</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage LocalVariance(ZenImage input, int kernelSize, Scripting.Enumerations.ZenFilteringMode normalization,bool interactive)
        {
            // A null image throws before any kernel value is looked at.
            if (input == null)
                throw new ArgumentNullException("input");
            // This overload takes a single kernel size and no third dimension; in interactive mode
            // it sets only KernelSize and Normalization on the function object.
            if (interactive)
            {
                Zenlelio.Micro.Processing.LocalVariance func = new Zenlelio.Micro.Processing.LocalVariance();
                func.Input = input.Core;
                // The metadata update happens before KernelSize is assigned, so the size the
                // caller passed is the one the dialog shows.
                func.UpdateMetadata();
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                // The single kernelSize is written to KernelSize, not to the per-axis KernelSizeX
                // and KernelSizeY properties used by the longer overload.
                func.KernelSize = kernelSize;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func); 
            }
            // The direct call uses the core LocalVariance overload that takes one kernel size and
            // a normalization and no dimension argument.
            return new ZenImage(ZenProcessing.ProcessingCore.LocalVariance(input.Core, kernelSize, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization)));
        }
        
        /// <summary>
        /// Performs a LocalVariance function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="kernelSizeX">Filter order size in pixel for x</param>
        /// <param name="kernelSizeY">Filter order size in pixel for y</param>
        /// <param name="kernelSize3rd">Filter order size in pixel for z</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">Slice or Channel if 4D Image</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage LocalVariance(ZenImage input, int kernelSizeX, int kernelSizeY, int kernelSize3rd, Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // Null input is rejected before the per-axis kernel sizes are used.
            if (input == null)
                throw new ArgumentNullException("input");
            

            // The interactive branch loads all three kernel sizes, the normalization and the
            // dimension into the dialog's function object.
            if (interactive)
            {
                Zenlelio.Micro.Processing.LocalVariance func = new Zenlelio.Micro.Processing.LocalVariance();
                func.Input = input.Core;
                
                // Input must be set before this refresh; the kernel sizes and modes are written
                // afterwards so they are the values the dialog opens with.
                func.UpdateMetadata();
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                // Each axis is set separately; for example, 5, 5 and 1 give a 5 by 5 window in X
                // and Y and size 1 along the third axis. No range check is made here.
                func.KernelSizeX = kernelSizeX;
                func.KernelSizeY = kernelSizeY;
                func.KernelSize3rd = kernelSize3rd;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func); 
            }
            // The direct core call takes the three sizes in X, Y, third order, then normalization
            // and dimension, each enum through its own converter.
            return new ZenImage(ZenProcessing.ProcessingCore.LocalVariance(input.Core, kernelSizeX, kernelSizeY, kernelSize3rd, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }
        
        /// <summary>
        /// Run LocalVariance on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="kernelSizeX">Filter order for x</param>
        /// <param name="kernelSizeY">Filter order for y</param>
        /// <param name="kernelSize3rd">Filter order for z</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage LocalVariance(ZenImage input, int kernelSizeX, int kernelSizeY, int kernelSize3rd, Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards the six explicit parameters with interactive false.
            return LocalVariance(input, kernelSizeX, kernelSizeY, kernelSize3rd, normalization, dimension3rd, false);
        }

        /// <summary>
        /// Performs a LocalVariance with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage LocalVariance(ZenImage input)
        {
            // Runs LocalVariance with the stored parameters and no dialog.
            return LocalVariance(input, false); 
        }

        /// <summary>
        /// Performs a LocalVariance with last used parameters and shows UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Shows UI if true</param>
        public ZenImage LocalVariance(ZenImage input, bool interactive)
        {
            // A null image throws before the temporary object exists.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary object only carries the stored LocalVariance settings.
            Zenlelio.Micro.Processing.LocalVariance locVar = new Zenlelio.Micro.Processing.LocalVariance();
            try
            {
                locVar.Input = input.Core;
                // After this call KernelSizeX, KernelSizeY, KernelSize3rd, Normalization and
                // Dimension3rd hold the values from the previous run.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(locVar);
                // Normalization is mapped to ZenFilteringMode by member name, and Enum.Parse
                // throws ArgumentException if that name has no scripting counterpart.
                Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode norm = (Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode)Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode), locVar.Normalization.ToString());
                // The per-axis sizes are passed back unchanged; a last run with 3, 3 and 1 repeats
                // with 3, 3 and 1, through the seven-argument overload.
                return LocalVariance(input, locVar.KernelSizeX, locVar.KernelSizeY, locVar.KernelSize3rd, norm, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(locVar.Dimension3rd), interactive);
            }
            finally
            {
                // Disposed only after the delegated call returns or throws.
                locVar.Dispose();
            }
            
        }

        /// <summary>
        /// Performs a Roberts function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">Slice or Channel if 4D Image</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage Roberts(ZenImage input, Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // Rejects a null input before building anything.
            if (input == null)
                throw new ArgumentNullException("input");
          

            // With interactive true, the caller's normalization and dimension become the dialog's
            // starting values.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Roberts func = new Zenlelio.Micro.Processing.Roberts();
                func.Input = input.Core;
                
                // Called after Input is set and before the parameters are assigned.
                func.UpdateMetadata();
                // ZenFilteringMode for Roberts is converted with ScriptingEnumConverter, the
                // dimension with the generated converter.
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func);
            }
            // The direct path runs the static Roberts on the core image and wraps the result.
            return new ZenImage(ZenProcessing.ProcessingCore.Roberts(input.Core, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }
        
        /// <summary>
        /// Run Roberts filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage Roberts(ZenImage input, Scripting.Enumerations.ZenFilteringMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards to the interactive overload with the dialog off.
            return Roberts(input, normalization, dimension3rd, false);
        }

        /// <summary>
        /// Performs a Roberts with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage Roberts(ZenImage input)
        {
            // Repeats the last Roberts settings silently.
            return Roberts(input, false); 
        }

        /// <summary>
        /// Performs a Roberts with last used parameters and shows UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Shows UI if true</param>
        public ZenImage Roberts(ZenImage input, bool interactive)
        {
            // Null input throws before the temporary Roberts object is created.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary object exists only to carry the stored parameters and is disposed in
            // finally.
            Zenlelio.Micro.Processing.Roberts roberts = new Zenlelio.Micro.Processing.Roberts();
            try
            {
                roberts.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(roberts);
                // The stored normalization is turned back into ZenFilteringMode by name, so a base
                // member whose name is missing from the scripting enum throws ArgumentException.
                Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode norm = (Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode)Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode), roberts.Normalization.ToString());
                // The explicit overload then decides between the dialog and the direct filter
                // call.
                return Roberts(input, norm, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(roberts.Dimension3rd), interactive);
            }
            finally
            {
                // Disposal runs after the delegated call has finished.
                roberts.Dispose();
            }
        }

        /// <summary>
        /// Performs a Sobel function with the specified parameters
        /// </summary>
        /// <param name="input">Image that should be used as input</param>
        /// <param name="normalization">Yes to normalize the output</param>
        /// <param name="dimension3rd">Slice or Channel if 4D Image</param>
        /// <param name="interactive">Show GUI to define parameters</param>
        /// <returns>Output Image</returns>
        public ZenImage Sobel(ZenImage input, Scripting.Enumerations.ZenSobelMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // A null image throws before anything else runs.
            if (input == null)
                throw new ArgumentNullException("input");

            // The Sobel dialog path differs in order: stored parameters are loaded first, then
            // input and metadata, then the caller's values.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Sobel func = new Zenlelio.Micro.Processing.Sobel();
                // This runs before Input is set, so it loads the stored Sobel parameters into an
                // object that has no image yet.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(func);
                
                // Input and the metadata refresh come after the stored values are loaded.
                func.Input = input.Core;
                func.UpdateMetadata();
                
                // These assignments come last and overwrite any stored normalization and
                // dimension, so the caller's arguments win. ZenSobelMode goes through
                // ScriptingEnumConverter.
                func.Normalization = Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);
                func.Dimension3rd = Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func);
            }
            // The direct path converts the Sobel mode and dimension, calls the static Sobel and
            // wraps the core result.
            return new ZenImage(ZenProcessing.ProcessingCore.Sobel(input.Core, Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization), Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }

        /// <summary>
        /// Run Sobel filter on input image with specified parameters
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="normalization">Normalization</param>
        /// <param name="dimension3rd">for multi-dim images, use "Channel" "Slice" or "Time"</param>
        /// <returns></returns>
        public ZenImage Sobel(ZenImage input, Scripting.Enumerations.ZenSobelMode normalization, Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards to the interactive overload with the dialog off.
            return Sobel(input, normalization, dimension3rd, false);
        }
       
        /// <summary>
        /// Performs a Sobel with last used parameters
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <returns>Output Image</returns>
        public ZenImage Sobel(ZenImage input)
        {
            // Runs Sobel with the stored parameters and no dialog.
            return Sobel(input, false); 
        }

        /// <summary>
        /// Performs a Sobel with last used parameters and shows UI
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="interactive">Shows UI if true</param>
        public ZenImage Sobel(ZenImage input, bool interactive)
        {
            // A null image fails here, before the temporary object is created.
            if (input == null)
                throw new ArgumentNullException("input");

            // This temporary Sobel object only carries the stored parameters.
            Zenlelio.Micro.Processing.Sobel sobel = new Zenlelio.Micro.Processing.Sobel();
            try
            {
                sobel.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(sobel);
                // Sobel normalization is parsed by name into ZenSobelMode, not ZenFilteringMode; a
                // missing name throws ArgumentException.
                Zenlelio.Micro.Scripting.Enumerations.ZenSobelMode norm = (Zenlelio.Micro.Scripting.Enumerations.ZenSobelMode)Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenSobelMode), sobel.Normalization.ToString());
                // Because the dialog path of the called overload loads the stored parameters again
                // and then overwrites them with these arguments, both routes end with the same
                // normalization and dimension.
                return Sobel(input, norm, Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(sobel.Dimension3rd), interactive); 
            }
            finally
            {
                // Disposed after the delegated call returns or throws.
                sobel.Dispose();
            }
        }

        /// <summary>
        /// Settings-object overloads pass the HighpassSetting straight to ProcessingCore; no enum
        /// conversion happens in this class.
        /// </summary>
        public ZenImage Highpass(ZenImage input, Scripting.ProcessingSettings.HighpassSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            // The core result is wrapped in a new ZenImage like every other direct call.
            return new ZenImage(ZenProcessing.ProcessingCore.Highpass(input.Core, parameter));
        }

        /// <summary>
        /// Same pattern for GradientMax: null check, then the settings object goes unchanged to the
        /// core.
        /// </summary>
        public ZenImage GradientMax(ZenImage input, Scripting.ProcessingSettings.GradientMaxSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.GradientMax(input.Core, parameter));
        }

        /// <summary>
        /// GradientSum with a settings object; only the image is checked for null.
        /// </summary>
        public ZenImage GradientSum(ZenImage input, Scripting.ProcessingSettings.GradientSumSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.GradientSum(input.Core, parameter));
        }

        /// <summary>
        /// Roberts with a settings object goes straight to the core filter.
        /// </summary>
        public ZenImage Roberts(ZenImage input, Scripting.ProcessingSettings.RobertsSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.Roberts(input.Core, parameter));
        }

        /// <summary>
        /// Sobel with a settings object goes straight to the core filter.
        /// </summary>
        public ZenImage Sobel(ZenImage input, Scripting.ProcessingSettings.SobelSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.Sobel(input.Core, parameter));
        }

        /// <summary>
        /// Laplace with a settings object goes straight to the core filter.
        /// </summary>
        public ZenImage Laplace(ZenImage input, Scripting.ProcessingSettings.LaplaceSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.Laplace(input.Core, parameter));
        }

        /// <summary>
        /// LocalVariance with a settings object; any per-axis sizes come from the settings object
        /// itself.
        /// </summary>
        public ZenImage LocalVariance(ZenImage input, Scripting.ProcessingSettings.LocalVarianceSetting parameter)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            return new ZenImage(ZenProcessing.ProcessingCore.LocalVariance(input.Core, parameter));
        }

        /// <summary>
        /// The interactive variant hands the settings object to the dialog together with a type
        /// map; with interactive false it matches the two-argument overload.
        /// </summary>
        public ZenImage Highpass(ZenImage input, Scripting.ProcessingSettings.HighpassSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // In dialog mode no parameter properties are set on the function object; the settings
            // object is passed alongside it instead.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Highpass func = new Zenlelio.Micro.Processing.Highpass();
                func.Input = input.Core;
                func.UpdateMetadata();
                // The map pairs the property names Dimension3rd and NormalizeMode with processing
                // enum types, and InteractiveFunctionExecute receives it together with the
                // settings object.
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                // Values are Type objects, stored as object; the two keys differ, so neither Add
                // call throws for a duplicate key.
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                
                // The three-argument InteractiveFunctionExecute receives the function object, the
                // caller's settings and the enum type map, and returns the dialog's image.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            // Without the dialog this matches the two-argument Highpass overload.
            return new ZenImage(ZenProcessing.ProcessingCore.Highpass(input.Core, parameter));
        }
        /// <summary>
        /// Same dialog setup as Highpass: input, metadata refresh, and the Dimension3rd and
        /// NormalizeMode type map.
        /// </summary>
        public ZenImage GradientMax(ZenImage input, Scripting.ProcessingSettings.GradientMaxSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                Zenlelio.Micro.Processing.GradientMax func = new Zenlelio.Micro.Processing.GradientMax();
                func.Input = input.Core;
                func.UpdateMetadata();
                // The map holds the same two entries in every settings-object dialog path,
                // including filters whose direct overloads take ZenFilteringMode.
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            return new ZenImage(ZenProcessing.ProcessingCore.GradientMax(input.Core, parameter));
        }
        /// <summary>
        /// GradientSum follows the same settings-object dialog pattern as GradientMax.
        /// </summary>
        public ZenImage GradientSum(ZenImage input, Scripting.ProcessingSettings.GradientSumSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                Zenlelio.Micro.Processing.GradientSum func = new Zenlelio.Micro.Processing.GradientSum();
                func.Input = input.Core;
                func.UpdateMetadata();
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            return new ZenImage(ZenProcessing.ProcessingCore.GradientSum(input.Core, parameter));
        }
        /// <summary>
        /// Roberts follows the same settings-object dialog pattern.
        /// </summary>
        public ZenImage Roberts(ZenImage input, Scripting.ProcessingSettings.RobertsSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                Zenlelio.Micro.Processing.Roberts func = new Zenlelio.Micro.Processing.Roberts();
                func.Input = input.Core;
                func.UpdateMetadata();
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            return new ZenImage(ZenProcessing.ProcessingCore.Roberts(input.Core, parameter));
        }
        /// <summary>
        /// The Sobel settings-object dialog path sets Input and calls UpdateMetadata before
        /// building the map.
        /// </summary>
        public ZenImage Sobel(ZenImage input, Scripting.ProcessingSettings.SobelSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                // Only Input is assigned; all other values reach the dialog through the settings
                // object.
                Zenlelio.Micro.Processing.Sobel func = new Zenlelio.Micro.Processing.Sobel();
                func.Input = input.Core;
                func.UpdateMetadata();
                // The same two-entry type map is built even though Sobel's direct overloads use
                // ZenSobelMode.
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            return new ZenImage(ZenProcessing.ProcessingCore.Sobel(input.Core, parameter));
        }
        /// <summary>
        /// Laplace follows the same settings-object dialog pattern, with a metadata refresh after
        /// the input is set.
        /// </summary>
        public ZenImage Laplace(ZenImage input, Scripting.ProcessingSettings.LaplaceSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                Zenlelio.Micro.Processing.Laplace func = new Zenlelio.Micro.Processing.Laplace();
                func.Input = input.Core;
                func.UpdateMetadata();
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();
                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            return new ZenImage(ZenProcessing.ProcessingCore.Laplace(input.Core, parameter));
        }
        /// <summary>
        /// LocalVariance follows the same settings-object dialog pattern; kernel sizes travel
        /// inside the settings object.
        /// </summary>
        public ZenImage LocalVariance(ZenImage input, Scripting.ProcessingSettings.LocalVarianceSetting parameter, bool interactive)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (interactive)
            {
                Zenlelio.Micro.Processing.LocalVariance func = new Zenlelio.Micro.Processing.LocalVariance();
                func.Input = input.Core;
                func.UpdateMetadata();
                System.Collections.Generic.Dictionary<string, object> dimensionAvailable = new System.Collections.Generic.Dictionary<string, object>();

                dimensionAvailable.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));
                dimensionAvailable.Add("NormalizeMode", typeof(Zenlelio.Micro.Processing.NormalizeMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(func, parameter, dimensionAvailable);
            }

            // Without the dialog this is identical to the two-argument LocalVariance overload.
            return new ZenImage(ZenProcessing.ProcessingCore.LocalVariance(input.Core, parameter));
        }
    }
}
