/*
 * Exposes binomial, wavelet, median, rank, sigma, Gaussian and lowpass smoothing to scripts and
 * COM clients, with each filter offered as a family of overloads. Short overloads fill in missing
 * arguments in one of two ways: they repeat one kernel size or sigma across all three axes, or
 * they read stored values off a temporary processing function object. They then forward to a
 * full-parameter overload. That overload either configures a fresh function object for
 * InteractiveFunctionExecute or calls the matching ProcessingCore routine and wraps its result in
 * a new ZenImage. Scripting enums reach processing enums by member name or through
 * GeneratedScriptingEnumConverter. Because the class is exported as a COM dual interface, COM
 * clients see the overloads under numbered names in declaration order, so reordering or inserting
 * methods changes what existing clients bind to.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// Provides Image Processing Functions for Smoothing Images
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("93C92C04-41EE-4E02-9A8F-B46BF4A42554")]
    [ComVisible(true)]
	public class FilteringSmooth : System.Runtime.InteropServices.StandardOleMarshalObject
	{
        /// <summary>
        /// Calculation for binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Binomial(ZenImage input, int kernelSize, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check comes before any function object is created or any stored value is
            // read, so a null image always fails with ArgumentNullException and never reaches the
            // processing layer.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // This flag picks one of two result sources. When true, the returned image is exactly
            // what InteractiveFunctionExecute returns for the configured function object. When
            // false, it is a new wrapper around what ProcessingCore.Binomial computes.
            if (interactive == true) // if not interactive calc in core
            {
                // Unlike the Median, Rank, Sigma, Lowpass, Gauss and Denoise explicit paths, no
                // stored values are loaded here. The object carries the Input, KernelSize and
                // Dimension3rd assigned below, plus whatever it holds after construction.
                var function = new Zenlelio.Micro.Processing.Binomial();
                function.Input = input.Core;
                function.UpdateMetadata();
                function.KernelSize = kernelSize;
                // The Binomial family converts dimensions with
                // GeneratedScriptingEnumConverter.ToBaseEnum, while the other filters in this
                // class convert by member name with Enum.Parse.
                function.Dimension3rd = GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);

                // The function object is handed to the executor and is not disposed in this
                // method, unlike the temporary objects in the default-value overloads.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // ProcessingCore works on the core image behind the wrapper, and its result is
                // wrapped in a new ZenImage. The caller therefore always receives a different
                // wrapper object from input.
                return new ZenImage(ZenProcessing.ProcessingCore.Binomial(input.Core, kernelSize, GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
            }
        }

        /// <summary>
        /// Calculation for binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Binomial(ZenImage input, int kernelSize, ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards with interactive false, so this overload always computes directly through
            // ProcessingCore.Binomial.
            return Binomial(input, kernelSize, dimension3rd, false);
        }

        /// <summary>
        /// Calculation for binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Binomial(ZenImage input)
        {
            // Takes both kernel size and dimension from stored values and never opens the
            // interactive path.
            return Binomial(input, false);
        }

        /// <summary>
        /// Calculation for binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Binomial(ZenImage input, bool interactive)
        {
            // Checked here as well as in the overload it forwards to, so a null image fails before
            // the temporary function object is created.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // This object exists only to supply defaults. Input is set first,
            // InitializeWithLastParameters fills the properties, and KernelSize and Dimension3rd
            // are then read back and passed on.
            var function = new Zenlelio.Micro.Processing.Binomial();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Example: if initialization leaves KernelSize at 5, the call becomes
                // Binomial(input, 5, convertedDimension, interactive). ToScriptingEnum turns the
                // processing dimension back into ZenThirdProcessingDimension, and the explicit
                // overload then reverses this with ToBaseEnum.
                return Binomial(input, function.KernelSize, GeneratedScriptingEnumConverter.ToScriptingEnum(function.Dimension3rd), interactive);
            }
            finally
            {
                // Dispose runs in finally, so the temporary object is released whether the
                // forwarded call returns or throws. In interactive mode the forwarded call builds
                // its own separate object, so disposing this one leaves that object untouched.
                function.Dispose();
            }
        }

        /// <summary>
        /// Wavelet decomposition filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="method">Wavelet</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Denoise(ZenImage input, ZenWavelet method, bool interactive)
        {
            // A null image is rejected before the wavelet name is converted, so
            // ArgumentNullException takes priority over any enum conversion error.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Denoise();
                function.Input = input.Core;
                // Stored values are loaded before Method is assigned, so the caller's wavelet
                // replaces the stored one rather than being overwritten by it. All other stored
                // Denoise settings stay on the object.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The wavelet crosses enums by name: ToString yields the ZenWavelet member name,
                // and Enum.Parse looks it up in Processing.Wavelet. A name with no counterpart
                // there throws ArgumentException.
                function.Method = (Zenlelio.Micro.Processing.Wavelet)Enum.Parse(typeof(Zenlelio.Micro.Processing.Wavelet), method.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Same name-based conversion as the interactive branch, done before
                // ProcessingCore.Denoise is reached, so both branches fail the same way on an
                // unmatched name.
                Zenlelio.Micro.Processing.Wavelet wavelet = (Zenlelio.Micro.Processing.Wavelet)Enum.Parse(typeof(Zenlelio.Micro.Processing.Wavelet), method.ToString());
                return new ZenImage(ZenProcessing.ProcessingCore.Denoise(input.Core, wavelet));
            }
        }

        /// <summary>
        /// Wavelet decomposition filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="method">Wavelet</param>
        public ZenImage Denoise(ZenImage input, ZenWavelet method)
        {
            // Forwards with interactive false, so the result always comes from
            // ProcessingCore.Denoise.
            return Denoise(input, method, false);
        }

        /// <summary>
        /// Wavelet decomposition filtering
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Denoise(ZenImage input)
        {
            // Uses the stored wavelet and computes directly rather than opening the interactive
            // path.
            return Denoise(input, false);
        }

        /// <summary>
        /// Wavelet decomposition filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Denoise(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Reads the stored wavelet off a temporary Denoise object and converts it back to
            // ZenWavelet by name before forwarding. In interactive mode the explicit overload
            // loads stored values again on its own new object and then applies this wavelet.
            var function = new Zenlelio.Micro.Processing.Denoise();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // If the stored Method name has no ZenWavelet counterpart, Enum.Parse throws here,
                // and the finally block still disposes the object.
                ZenWavelet wavelet = (ZenWavelet)Enum.Parse(typeof(ZenWavelet), function.Method.ToString());
                return Denoise(input, wavelet, interactive);
            }
            finally
            {
                // Released on every exit path, including exceptions from the conversion or the
                // forwarded call.
                function.Dispose();
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Median(ZenImage input, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check precedes the interactive branch, so UpdateMetadata and stored-value
            // loading never run on a null image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Median();
                function.Input = input.Core;
                function.UpdateMetadata();   // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Stored values are loaded after UpdateMetadata and before the five assignments
                // below. Stored settings fill the object first, and the caller's kernel sizes and
                // dimension then take precedence. Reversing the order would let the stored values
                // replace the caller's.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // This method does no range checking of its own on the kernel sizes; they go to
                // the function object exactly as given.
                function.KernelSizeX = kernelSizeX;
                function.KernelSizeY = kernelSizeY;
                function.KernelSize3rd = kernelSize3rd;
                // Dimension crosses enums by member name. A ZenThirdProcessingDimension name
                // absent from Processing.ThirdProcessingDimension makes Enum.Parse throw
                // ArgumentException before the executor is reached.
                function.Dimension3rd = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Converted before ProcessingCore.Median is called, so an unmatched dimension name
                // fails here and no computation starts.
                Zenlelio.Micro.Processing.ThirdProcessingDimension dimension = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());
                // The three kernel sizes and the converted dimension pass straight through to
                // ProcessingCore.Median, and the returned core image is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Median(input.Core, kernelSizeX, kernelSizeY, kernelSize3rd, dimension));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Median(ZenImage input, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards with interactive false, so this overload always computes through
            // ProcessingCore.Median.
            return Median(input, kernelSizeX, kernelSizeY, kernelSize3rd, dimension3rd, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Median(ZenImage input, int kernelSize, bool interactive)
        {
            // One kernel size fills all three axes, and the third dimension is fixed to None. For
            // example, Median(img, 5, true) runs as Median(img, 5, 5, 5, None, true), so any
            // stored Dimension3rd is overridden even on the interactive path.
            return Median(input, kernelSize, kernelSize, kernelSize, ZenThirdProcessingDimension.None, interactive);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        public ZenImage Median(ZenImage input, int kernelSize)
        {
            // Square kernel, dimension None, direct computation: Median(img, 3) becomes
            // Median(img, 3, 3, 3, None, false).
            return Median(input, kernelSize, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Median(ZenImage input)
        {
            // Uses stored kernel sizes and dimension and computes directly.
            return Median(input, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Median(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Reads KernelSizeX, KernelSizeY, KernelSize3rd and Dimension3rd from a temporary
            // Median object filled by InitializeWithLastParameters. Unlike the explicit
            // interactive path, UpdateMetadata is not called on this object before reading.
            var function = new Zenlelio.Micro.Processing.Median();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Conversion runs the other way here, from the processing enum to
                // ZenThirdProcessingDimension by name, and the explicit overload converts it back.
                // A name present on only one side throws ArgumentException.
                var dimension = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                // Example: stored sizes 3, 3 and 1 turn this into Median(input, 3, 3, 1,
                // convertedDimension, interactive).
                return Median(input, function.KernelSizeX, function.KernelSizeY, function.KernelSize3rd, dimension, interactive);
            }
            finally
            {
                // Released on every exit path; the interactive forwarded call owns a different
                // object, so disposing this one does not affect it.
                function.Dispose();
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="rankValue">rank for the rank filter of 100% defined as the first element of the kernel</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Rank(ZenImage input, int rankValue, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check precedes the interactive branch, so no function object is built for a
            // null image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Rank();
                function.Input = input.Core;
                function.UpdateMetadata();   // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Stored values are applied before the caller's five values below, so every
                // argument passed to this overload wins over the stored setting of the same name.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // RankValue is set along with the kernel sizes; this layer does not check it
                // against the kernel size or any range.
                function.RankValue = rankValue;
                function.KernelSizeX = kernelSizeX;
                function.KernelSizeY = kernelSizeY;
                function.KernelSize3rd = kernelSize3rd;
                // Same name-based dimension conversion as the Median path, with ArgumentException
                // on a name missing from the processing enum.
                function.Dimension3rd = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Converted before ProcessingCore.Rank is called, so an unmatched dimension name
                // stops the call before any computation.
                Zenlelio.Micro.Processing.ThirdProcessingDimension dimension = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());
                // The rank value, sizes and dimension pass through unchanged, and the core result
                // is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Rank(input.Core, rankValue, kernelSizeX, kernelSizeY, kernelSize3rd, dimension));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="rankValue">rank for the rank filter of 100% defined as the first element of the kernel</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Rank(ZenImage input, int rankValue, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards with interactive false, so the result always comes from
            // ProcessingCore.Rank.
            return Rank(input, rankValue, kernelSizeX, kernelSizeY, kernelSize3rd, dimension3rd, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="rankValue">rank for the rank filter of 100% defined as the first element of the kernel</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Rank(ZenImage input, int rankValue, int kernelSize, bool interactive)
        {
            // One kernel size fills all three axes, and the dimension is forced to None. For
            // example, Rank(img, 50, 3, false) runs as Rank(img, 50, 3, 3, 3, None, false).
            return Rank(input, rankValue, kernelSize, kernelSize, kernelSize, ZenThirdProcessingDimension.None, interactive);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="rankValue">rank for the rank filter of 100% defined as the first element of the kernel</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        public ZenImage Rank(ZenImage input, int rankValue, int kernelSize)
        {
            // Square kernel, dimension None, direct computation, with the caller's rank value
            // kept.
            return Rank(input, rankValue, kernelSize, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Rank(ZenImage input)
        {
            // Uses stored rank value, sizes and dimension and computes directly.
            return Rank(input, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Rank(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The temporary Rank object supplies RankValue and the three kernel sizes along with
            // Dimension3rd. UpdateMetadata is not called on it before
            // InitializeWithLastParameters.
            var function = new Zenlelio.Micro.Processing.Rank();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Processing dimension to scripting dimension by member name. The explicit
                // overload reverses this, so the name must exist in both enums or Enum.Parse
                // throws.
                var dimension = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                return Rank(input, function.RankValue, function.KernelSizeX, function.KernelSizeY, function.KernelSize3rd, dimension, interactive);
            }
            finally
            {
                // Released on every exit path, including a failed conversion.
                function.Dispose();
            }
        }


        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaValue">sigmaValue for the maximum range of intensity variation of the neighborhood pixels</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Sigma(ZenImage input, double sigmaValue, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check precedes the interactive branch, so no Sigma function object is
            // created for a null image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Sigma();
                function.Input = input.Core;
                function.UpdateMetadata();   // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Stored values load before the caller's values are assigned, so the five
                // arguments below override any stored setting with the same name.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // SigmaValue is a double and is passed through without range checks at this layer;
                // the kernel sizes follow the same rule.
                function.SigmaValue = sigmaValue;
                function.KernelSizeX = kernelSizeX;
                function.KernelSizeY = kernelSizeY;
                function.KernelSize3rd = kernelSize3rd;
                // Name-based dimension conversion, throwing ArgumentException for a member with no
                // processing counterpart.
                function.Dimension3rd = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Converted before ProcessingCore.Sigma is called, so a bad dimension name fails
                // before any computation.
                Zenlelio.Micro.Processing.ThirdProcessingDimension dimension = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());
                // The core result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Sigma(input.Core, sigmaValue, kernelSizeX, kernelSizeY, kernelSize3rd, dimension));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaValue">sigmaValue for the maximum range of intensity variation of the neighborhood pixels</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Sigma(ZenImage input, double sigmaValue, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards with interactive false, so the result always comes from
            // ProcessingCore.Sigma.
            return Sigma(input, sigmaValue, kernelSizeX, kernelSizeY, kernelSize3rd, dimension3rd, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaValue">sigmaValue for the maximum range of intensity variation of the neighborhood pixels</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Sigma(ZenImage input, double sigmaValue, int kernelSize, bool interactive)
        {
            // One kernel size fills all three axes, and the dimension is None. For example,
            // Sigma(img, 10.0, 7, true) runs as Sigma(img, 10.0, 7, 7, 7, None, true).
            return Sigma(input, sigmaValue, kernelSize, kernelSize, kernelSize, ZenThirdProcessingDimension.None, interactive);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaValue">sigmaValue for the maximum range of intensity variation of the neighborhood pixels</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        public ZenImage Sigma(ZenImage input, double sigmaValue, int kernelSize)
        {
            // Square kernel, dimension None, direct computation, with the caller's sigma value
            // kept.
            return Sigma(input, sigmaValue, kernelSize, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Sigma(ZenImage input)
        {
            // Uses stored sigma value, sizes and dimension and computes directly.
            return Sigma(input, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Sigma(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The temporary Sigma object supplies SigmaValue, the three kernel sizes and
            // Dimension3rd after InitializeWithLastParameters. UpdateMetadata is not called on it
            // first.
            var function = new Zenlelio.Micro.Processing.Sigma();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Processing dimension to scripting dimension by name; the explicit overload
                // converts it back, so the name must exist in both enums.
                var dimension = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                return Sigma(input, function.SigmaValue, function.KernelSizeX, function.KernelSizeY, function.KernelSize3rd, dimension, interactive);
            }
            finally
            {
                // Released on every exit path.
                function.Dispose();
            }
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigma">standard deviation for the Gaussian distribution in 3 dimensions of the image the same value</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Gauss(ZenImage input, double sigma, bool interactive)
        {
            // One sigma is used for all three axes, and the dimension is None. For example,
            // Gauss(img, 2.0, true) becomes Gauss(img, 2.0, 2.0, 2.0, None, true). No null check
            // is needed here because the six-argument overload performs it first.
            return Gauss(input, sigma, sigma, sigma, ZenThirdProcessingDimension.None, interactive);
        }


        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigma">standard deviation for the Gaussian distribution in 3 dimensions of the image the same value</param>
        public ZenImage Gauss(ZenImage input, double sigma)
        {
            // Forwards with interactive false, so the result comes from ProcessingCore.Gauss.
            return Gauss(input, sigma, false);
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Gauss(ZenImage input)
        {
            // Uses stored sigmas and dimension and computes directly.
            return Gauss(input, false);
        }
        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Gauss(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The temporary Gauss object supplies SigmaX, SigmaY, Sigma3rd and Dimension3rd after
            // InitializeWithLastParameters, and those values are forwarded unchanged.
            var function = new Zenlelio.Micro.Processing.Gauss();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Processing dimension to scripting dimension by name; the explicit overload
                // reverses this, so the name must exist in both enums.
                var dimension = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                // Example: stored sigmas 1.0, 1.0 and 0.5 turn this into Gauss(input, 1.0, 1.0,
                // 0.5, convertedDimension, interactive).
                return Gauss(input, function.SigmaX, function.SigmaY, function.Sigma3rd, dimension, interactive);
            }
            finally
            {
                // Released on every exit path.
                function.Dispose();
            }
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaX">standard deviation for the Gaussian distribution in the x-dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="sigmaY">standard deviation for the Gaussian distribution in the y-dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="sigma3rd">standard deviation for the Gaussian distribution in the third dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Gauss(ZenImage input, double sigmaX, double sigmaY, double sigma3rd, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check precedes the interactive branch, so no Gauss object is created for a
            // null image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Gauss();
                function.Input = input.Core;
                // As in the Median, Rank, Sigma and Lowpass explicit paths, UpdateMetadata runs
                // before stored values are loaded here.
                function.UpdateMetadata();
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The three sigmas and the dimension are assigned after loading, so the caller's
                // values override the stored ones.
                function.SigmaX = sigmaX;
                function.SigmaY = sigmaY;
                function.Sigma3rd = sigma3rd;
                function.Dimension3rd = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Converted before ProcessingCore.Gauss is called, so an unmatched dimension name
                // fails first.
                Zenlelio.Micro.Processing.ThirdProcessingDimension dimension = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());
                // The sigmas pass through as given, and the core result is wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Gauss(input.Core, sigmaX, sigmaY, sigma3rd, dimension));
            }
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="sigmaX">standard deviation for the Gaussian distribution in the x-dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="sigmaY">standard deviation for the Gaussian distribution in the y-dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="sigma3rd">standard deviation for the Gaussian distribution in the third dimension. 0 = No Sigma 0. !=0.01</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Gauss(ZenImage input, double sigmaX, double sigmaY, double sigma3rd, ZenThirdProcessingDimension dimension3rd)
        {
            // Forwards with interactive false, so this overload always computes directly.
            return Gauss(input, sigmaX, sigmaY, sigma3rd, dimension3rd, false);
        }

        /// <summary>
        /// Lowpass filtering
        /// </summary>
        /// <param name="input">input Image</param>
        public ZenImage Lowpass(ZenImage input)
        {
            // Uses stored count, sizes and dimension and computes directly.
            return Lowpass(input, false);
        }

        /// <summary>
        /// Lowpass filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Lowpass(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The temporary Lowpass object supplies Count, the three kernel sizes and Dimension3rd
            // after InitializeWithLastParameters. UpdateMetadata is not called on it first.
            var function = new Zenlelio.Micro.Processing.Lowpass();

            try
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Processing dimension to scripting dimension by name; the name must exist in both
                // enums, because the explicit overload converts it back.
                var dimension = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                return Lowpass(input, function.Count, function.KernelSizeX, function.KernelSizeY, function.KernelSize3rd, dimension, interactive);
            }
            finally
            {
                // Released on every exit path.
                function.Dispose();
            }
        }

        /// <summary>
        /// Lowpass
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="count">history stack of size 0...50</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        public ZenImage Lowpass(ZenImage input, int count, int kernelSize)
        {
            // Square kernel, dimension None, direct computation: Lowpass(img, 4, 3) runs as
            // Lowpass(img, 4, 3, 3, 3, None, false).
            return Lowpass(input, count, kernelSize, false);
        }

        /// <summary>
        /// Lowpass
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="count">history stack of size 0...50</param>
        /// <param name="kernelSize">size of the filter kernel</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Lowpass(ZenImage input, int count, int kernelSize, bool interactive)
        {
            // One kernel size fills all three axes, and the dimension is forced to None,
            // overriding any stored dimension even on the interactive path.
            return Lowpass(input, count, kernelSize, kernelSize, kernelSize, ZenThirdProcessingDimension.None, interactive);
        }

        /// <summary>
        /// Lowpass
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="count">history stack of size 0...50</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Lowpass(ZenImage input, int count, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            // The null check precedes the interactive branch, so UpdateMetadata never runs on a
            // null image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Lowpass();
                function.Input = input.Core;
                function.UpdateMetadata(); // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Stored values load after UpdateMetadata and before the caller's five values, so
                // the assignments below take precedence.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Count is passed through without range checks at this layer, like the kernel
                // sizes that follow.
                function.Count = count;
                function.KernelSizeX = kernelSizeX;
                function.KernelSizeY = kernelSizeY;
                function.KernelSize3rd = kernelSize3rd;
                // Name-based dimension conversion, throwing ArgumentException for a name absent
                // from the processing enum.
                function.Dimension3rd = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Converted before ProcessingCore.Lowpass is called, so an unmatched name fails
                // before any computation.
                Zenlelio.Micro.Processing.ThirdProcessingDimension dimension = (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), dimension3rd.ToString());
                // Count, sizes and dimension pass through unchanged, and the core result is
                // wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Lowpass(input.Core, count, kernelSizeX, kernelSizeY, kernelSize3rd, dimension));
            }
        }

        /// <summary>
        /// Lowpass
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="count">history stack of size 0...50</param>
        /// <param name="kernelSizeX">x-dimension size of the filter kernel</param>
        /// <param name="kernelSizeY">y-dimension size of the filter kernel</param>
        /// <param name="kernelSize3rd">3rd-dimension size of the filter kernel</param>
        /// <param name="dimension3rd">completes the filter three-dimensional</param>
        public ZenImage Lowpass(ZenImage input, int count, int kernelSizeX, int kernelSizeY, int kernelSize3rd, ZenThirdProcessingDimension dimension3rd)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Forwards with interactive false, so the result comes from ProcessingCore.Lowpass.
            return Lowpass(input, count, kernelSizeX, kernelSizeY, kernelSize3rd, dimension3rd, false);
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Gauss filtering</param>
        public ZenImage Gauss(ZenImage input, GaussSetting parameter)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // The settings object goes straight to ProcessingCore.Gauss without stored-value
            // loading or enum conversion at this layer. This is the same call the non-interactive
            // branch of the three-argument overload makes.
            return new ZenImage(ZenProcessing.ProcessingCore.Gauss(input.Core, parameter));
        }

        /// <summary>
        /// Gauss filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Gauss filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Gauss(ZenImage input, GaussSetting parameter, bool interactive)
        {
            // Rejects a null image before either branch, so neither the executor nor
            // ProcessingCore receives a missing core image.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                // Input is set and UpdateMetadata runs on the Gauss object; InitializeWithLastParameters
                // does not run before the object, the settings and the adjustment map go to the executor.
                var function = new Zenlelio.Micro.Processing.Gauss();
                function.Input = input.Core;
                function.UpdateMetadata();
                // The map holds a single entry: the property name Dimension3rd paired with the
                // processing-side ThirdProcessingDimension type. It is passed along with the
                // settings object, and every settings-based interactive path in this class builds
                // this same entry.
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // Non-interactive results come from the settings-based ProcessingCore.Gauss
                // overload and are wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Gauss(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Lowpass filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Lowpass filtering</param>
        public ZenImage Lowpass(ZenImage input, LowpassSetting parameter)
        {
            // Forwards with interactive false, so the settings are applied directly through
            // ProcessingCore.Lowpass.
            return Lowpass(input, parameter, false);
        }

        /// <summary>
        /// Lowpass filtering
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Lowpass filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Lowpass(ZenImage input, LowpassSetting parameter, bool interactive)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Lowpass();
                function.Input = input.Core;
                // Lowpass runs UpdateMetadata here but does not load stored values, so apart from
                // Input and metadata the object goes to the executor as constructed.
                function.UpdateMetadata(); // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Same single Dimension3rd to ThirdProcessingDimension entry as the other
                // settings-based paths, passed alongside the settings object.
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // The settings object goes straight to ProcessingCore.Lowpass, and the core result
                // is wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Lowpass(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Binomial filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Binomial(ZenImage input, BinomialSetting parameter, bool interactive)
        {
            // Rejects a null image before either branch.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core 
            {
                // As with Gauss, Input is set and UpdateMetadata runs. There is no stored-value
                // loading before the executor receives the object, the settings and the map.
                var function = new Zenlelio.Micro.Processing.Binomial();
                function.Input = input.Core;
                function.UpdateMetadata();
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // The settings object goes straight to ProcessingCore.Binomial, and the core
                // result is wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Binomial(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Binomial filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Binomial filtering</param>
        public ZenImage Binomial(ZenImage input, BinomialSetting parameter)
        {
            // Forwards with interactive false, so this overload always computes directly.
            return Binomial(input, parameter, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Median filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Median(ZenImage input, MedianSetting parameter, bool interactive)
        {
            // Rejects a null image before either branch.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Median();
                function.Input = input.Core;
                function.UpdateMetadata(); // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Median runs both UpdateMetadata and InitializeWithLastParameters, in that order,
                // so the object already carries stored values when it is passed together with the
                // caller's settings.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Same single Dimension3rd entry as the other settings-based paths.
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // The settings object goes straight to ProcessingCore.Median, and the core result
                // is wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Median(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Median filtering</param>
        public ZenImage Median(ZenImage input, MedianSetting parameter)
        {
            // Forwards with interactive false, so the settings are applied directly.
            return Median(input, parameter, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Rank filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Rank(ZenImage input, RankSetting parameter, bool interactive)
        {
            // Rejects a null image before either branch.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core
            {
                var function = new Zenlelio.Micro.Processing.Rank();
                function.Input = input.Core;
                function.UpdateMetadata(); // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // As for Median, metadata is updated and stored values are loaded before the
                // object and the caller's settings are handed to the executor together.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // The settings object goes straight to ProcessingCore.Rank, and the core result is
                // wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Rank(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Rank filtering</param>
        public ZenImage Rank(ZenImage input, RankSetting parameter)
        {
            // Forwards with interactive false, so the settings are applied directly.
            return Rank(input, parameter, false);
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Sigma filtering</param>
        /// <param name="interactive">if true, is started directly with the processing in the script script editor</param>
        public ZenImage Sigma(ZenImage input, SigmaSetting parameter, bool interactive)
        {
            // Rejects a null image before either branch.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (interactive == true) // if not interactive calc in core 
            {
                var function = new Zenlelio.Micro.Processing.Sigma();
                function.Input = input.Core;
                function.UpdateMetadata(); // UpdateMetadata is needed to initialize the Limit parameters "Dimension3rd" and the "KernelSizes" depending on the input
                // Metadata is updated and stored values are loaded first, matching the Median and
                // Rank settings-based paths, before the executor receives the object, the settings
                // and the map.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                System.Collections.Generic.Dictionary<string, object> targetAdjustments = new System.Collections.Generic.Dictionary<string, object>();
                targetAdjustments.Add("Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, targetAdjustments);
            }
            else
            {
                // The settings object goes straight to ProcessingCore.Sigma, and the core result
                // is wrapped in a new ZenImage.
                return new ZenImage((ZenProcessing.ProcessingCore.Sigma(input.Core, parameter)));
            }
        }

        /// <summary>
        /// Rank filtering of an image
        /// </summary>
        /// <param name="input">input Image</param>
        /// <param name="parameter">specifies the parameter of the Sigma filtering</param>
        public ZenImage Sigma(ZenImage input, SigmaSetting parameter)
        {
            // Forwards with interactive false, so the settings are applied directly through
            // ProcessingCore.Sigma.
            return Sigma(input, parameter, false);
        }
	}
}
