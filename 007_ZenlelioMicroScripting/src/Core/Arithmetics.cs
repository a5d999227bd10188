/*
 * Exposes pixel arithmetic on one or two images to scripts and turns each call into work for
 * ZenProcessing.ProcessingCore. Every operation has two paths: with interactive false it calls the
 * matching ProcessingCore method and wraps the result in a new ZenImage, and with interactive true
 * it builds a Zenlelio.Micro.Processing function object, presets it and returns whatever
 * InteractiveFunctionExecute gives back. Overloads that take no value for an operation's parameter
 * first create a short-lived function object, fill it through InitializeWithLastParameters, read
 * the stored value back and forward it to the full overload. A last group of overloads takes a
 * settings object and passes it straight through instead of individual numbers. The class keeps no
 * state between calls apart from the lazily created Settings object.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Provides functions for arithmetic operations like addition, subtraction, ...
    /// </summary>
    public class Arithmetics : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        /// <summary>
        /// Backing store for Settings; it stays null until the property is first read, and no
        /// method in this class writes it anywhere else.
        /// </summary>
        private Zenlelio.Micro.Scripting.ProcessingSettings.ArithmeticSettings settings;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Zenlelio.Micro.Scripting.ProcessingSettings.ArithmeticSettings Settings
        {
            // Lazy creation: the first read builds an ArithmeticSettings with its parameterless
            // constructor, and every later read on the same Arithmetics instance returns that same
            // object, so changes a script makes through it stay on this instance.
            get
            {
                // The null test is the only guard, so the property never returns null; it holds no
                // lock, so two threads reading it for the first time at once could each run the
                // constructor.
                if (settings == null)
                {
                    // Built with default values; nothing here copies values in from the stored
                    // last parameters that the other overloads read.
                    settings = new Zenlelio.Micro.Scripting.ProcessingSettings.ArithmeticSettings();
                }

                // Returns the cached instance, which is the one from the first read unless the
                // field was reset in code not found in this class.
                return settings;
            }
        }

        #region AddConstant

        /// <summary>
        /// Adds a constant to each pixel's value of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">The value of the constant to be added.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Add Constant dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage AddConstant(ZenImage input, double operand, bool interactive)
        {
            // Validation comes before the branch, so both the dialog path and the direct path
            // reject a null image before any processing object is built.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // The flag alone picks the path; operand is used either way, as the dialog's starting
            // value or as the value applied directly.
            if (interactive)
            {
                // This function object is not wrapped in using, unlike the probe objects in the
                // last-parameter overloads, so it is handed on to InteractiveFunctionExecute as
                // created.
                Zenlelio.Micro.Processing.AddConstant function = new Zenlelio.Micro.Processing.AddConstant();
                function.Input = input.Core;
                // Presets the dialog's operand with the caller's value; any stored last parameter
                // is not consulted on this path.
                function.Operand = operand;

                // The result of InteractiveFunctionExecute is returned as it is; this path never
                // wraps it in a new ZenImage the way the direct path does.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: passes the underlying Core image and the operand to
                // ProcessingCore.AddConstant and wraps the returned core image in a fresh ZenImage
                // for the script.
                return new ZenImage(ZenProcessing.ProcessingCore.AddConstant(input.Core, operand));
            }
        }

        /// <summary>
        /// Adds a constant to each pixel's value of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">The value of the constant to be added.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage AddConstant(ZenImage input, double operand)
        {
            // Two-argument form: fixes interactive to false, so the operand is applied at once and
            // no dialog opens.
            return AddConstant(input, operand, false);
        }

        /// <summary>
        /// Adds a constant to each pixel's value of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage AddConstant(ZenImage input)
        {
             // One-argument form delegates to the flag overload with false. Example trace:
             // AddConstant(img) goes to AddConstant(img, false), which reads a stored Operand of,
             // say, 10 and ends in AddConstant(img, 10, false), the same as calling
             // AddConstant(img, 10).
             return AddConstant(input, false);
        }

        /// <summary>
        /// Adds a constant to each pixel's value of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Add Constant dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage AddConstant(ZenImage input, bool interactive)
        {
            // Checked here as well as in the three-argument overload, because the Core property of
            // input is read before that overload is reached.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // The using block disposes this probe object only after the nested call below has
            // returned, since the return sits inside the block; its Operand value is therefore
            // read while the object is still alive.
            using (Zenlelio.Micro.Processing.AddConstant function = new Zenlelio.Micro.Processing.AddConstant())
            {
                // The probe gets the caller's image before initialization, so it is fully set up
                // when its stored parameters are loaded.
                function.Input = input.Core;

                // Fills the probe's parameters with the last values ProcessingCore keeps for this
                // function type; the probe is then only read, never executed.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Operand, inherited from MonadicArithmetic, becomes the explicit operand of the
                // full overload, which then either applies it or opens a dialog preset with it.
                return AddConstant(input, function.Operand, interactive);
            }
        }

        #endregion AddConstant

        #region Addition

        /// <summary>
        /// Adds the pixels value of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="normalization">Normalization mode to be used.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.Enumerations.ZenAdditionMode normalization, bool interactive)
        {
            // Both images are checked in order, so when both are null the exception names input1.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // On either path the scripting enum value is turned into the processing enum by
            // ScriptingEnumConverter.ToBaseEnum before use.
            if (interactive)
            {
                // A new Addition function is created per dialog call and is given both inputs:
                // Input takes the first image and Input2 the second, matching the argument order.
                Zenlelio.Micro.Processing.Addition function = new Zenlelio.Micro.Processing.Addition();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The dialog starts with the caller's normalization mode, converted from
                // ZenAdditionMode; stored last parameters play no part here.
                function.Normalization = Zenlelio.Micro.Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization);

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct path: ProcessingCore.Addition gets both core images and the converted
                // mode, and its result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Addition(input1.Core, input2.Core, Zenlelio.Micro.Scripting.Enumerations.ScriptingEnumConverter.ToBaseEnum(normalization)));                
            }
        }

        /// <summary>
        /// Adds the pixels value of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="normalization">Normalization mode to be used.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.Enumerations.ZenAdditionMode normalization)
        {
            // Normalization supplied, no flag: runs directly without a dialog.
            return Addition(input1, input2, normalization, false);
        }

        /// <summary>
        /// Adds the pixels value of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2)
        {
            // No mode and no flag: goes through the last-parameter overload with interactive
            // false, so the stored normalization of the Addition function decides the result.
            return Addition(input1, input2, false);
        }

        /// <summary>
        /// Adds the pixels value of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Same two null checks as the full overload, done here because both images' Core
            // properties are read before that overload runs.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // The probe Addition object exists only to read stored parameters; it is disposed
            // after the forwarded call completes.
            using (Zenlelio.Micro.Processing.Addition function = new Zenlelio.Micro.Processing.Addition())
            {
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Loads the last stored Addition parameters into the probe, which include its
                // Normalization value used below.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Converts by name rather than through ScriptingEnumConverter: the processing enum
                // value is formatted with ToString and parsed as ZenAdditionMode. A value whose
                // name is N becomes the ZenAdditionMode member named N; a name with no matching
                // member makes Enum.Parse throw ArgumentException; a value with no name formats as
                // digits, such as "7", which Enum.Parse takes as the number 7.
                Zenlelio.Micro.Scripting.Enumerations.ZenAdditionMode mode = (Zenlelio.Micro.Scripting.Enumerations.ZenAdditionMode)System.Enum.Parse(typeof(Zenlelio.Micro.Scripting.Enumerations.ZenAdditionMode), function.Normalization.ToString());

                // The converted mode is passed to the full overload, where ToBaseEnum turns it
                // back into the processing enum, so the round trip must map each mode onto itself
                // for the stored value to survive unchanged.
                return Addition(input1, input2, mode, interactive);
            }
        }

        #endregion Addition

        #region Average

        /// <summary>
        /// Average the intensities of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Average(ZenImage input1, ZenImage input2)
        {
            // No flag: the average is computed directly with no dialog. Average has no
            // stored-parameter variant among the plain overloads since it takes no numeric
            // parameter.
            return Average(input1, input2, false);
        }

        /// <summary>
        /// Average the intensities of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Average dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Average(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Both images must be non-null; input1 is tested first.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // The interactive branch only attaches the two images; the Average function gets no
            // other preset, so the dialog starts from whatever the function object holds by
            // itself.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Average function = new Zenlelio.Micro.Processing.Average();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: ProcessingCore.Average receives only the two core images, and the
                // returned image is wrapped for scripting.
                return new ZenImage( ZenProcessing.ProcessingCore.Average(input1.Core, input2.Core));
            }
        }

        #endregion Average

        #region Combine

        /// <summary>
        /// Combines the pixels' values of two images. Output = Factor1 * input1 + Factor2 * input2 + Offset
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="factor1">First image factor.</param>
        /// <param name="factor2">Second image factor.</param>
        /// <param name="offset">Offset value.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive combination dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2, double factor1, double factor2, double offset, bool interactive)
        {
            // Validation happens before any function object is created, so a null image never
            // reaches ProcessingCore.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Factor1, Factor2 and Offset are all used on both paths, either as dialog presets or
            // as direct arguments.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Combine function = new Zenlelio.Micro.Processing.Combine();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The three presets are set from the caller's arguments in their own roles:
                // factor1 to Factor1, factor2 to Factor2 and offset to Offset.
                function.Factor1 = factor1;
                function.Factor2 = factor2;
                function.Offset = offset;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call: the arguments go to ProcessingCore.Combine in the order factor1,
                // factor2, offset, so swapping them at this call would swap their roles.
                return new ZenImage(ZenProcessing.ProcessingCore.Combine(input1.Core, input2.Core, factor1, factor2, offset));                
            }
        }

        /// <summary>
        /// Combines the pixels' values of two images. Output = Factor1 * input1 + Factor2 * input2 + Offset
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="factor1">First image factor.</param>
        /// <param name="factor2">Second image factor.</param>
        /// <param name="offset">Offset value.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2, double factor1, double factor2, double offset)
        {
            // Explicit values and no flag: applied directly with no dialog.
            return Combine(input1, input2, factor1, factor2, offset, false);
        } 

        /// <summary>
        /// Combines the pixels' values of two images. Output = Factor1 * input1 + Factor2 * input2 + Offset
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2)
        {
            // No values and no flag: goes through the last-parameter overload, so the stored
            // Factor1, Factor2 and Offset of the Combine function set the result.
            return Combine(input1, input2, false);
        }

        /// <summary>
        /// Combines the pixels' values of two images. Output = Factor1 * input1 + Factor2 * input2 + Offset
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive combination dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Images are checked here before their Core properties are assigned to the probe.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Probe Combine object; disposed only after the forwarded call has returned, so its
            // three values are read while it is alive.
            using (Zenlelio.Micro.Processing.Combine function = new Zenlelio.Micro.Processing.Combine())
            {
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Loads the stored Combine parameters into the probe's Factor1, Factor2 and
                // Offset.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Forwards all three stored values at once. Example trace: with stored values 0.5,
                // 0.5 and 0, Combine(a, b) behaves exactly as Combine(a, b, 0.5, 0.5, 0, false).
                return Combine(input1, input2, function.Factor1, function.Factor2, function.Offset, interactive);
            }
        }

        #endregion Combine

        #region Division

        /// <summary>
        /// Divides the pixels values of two images and multiplies them with a factor.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="factor">Output value will be multiplied with this factor.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2, double factor, bool interactive)
        {
            // Both images are required; input1 is tested first and names the exception when both
            // are missing.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // factor is used on both paths, either as the dialog's starting value or as the direct
            // argument.
            if (interactive)
            {
                // Input receives the first image and Input2 the second; the direct path passes
                // them in the same order, so both paths use the same operand order.
                Zenlelio.Micro.Processing.Division function = new Zenlelio.Micro.Processing.Division();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Presets the dialog with the caller's factor; stored parameters are not read on
                // this path.
                function.Factor = factor;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call: ProcessingCore.Division with both core images and the factor,
                // wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Division(input1.Core, input2.Core, factor));                
            }
        }

        /// <summary>
        /// Divides the pixels values of two images and multiplies them with a factor.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="factor">Output value will be multiplied with this factor.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2, double factor)
        {
            // Factor given, no flag: divides at once with no dialog.
            return Division(input1, input2, factor, false);
        }

        /// <summary>
        /// Divides the pixels values of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2)
        {
            // Even without a factor argument the result is scaled: this routes through the
            // last-parameter overload, which supplies the stored Division Factor.
            return Division(input1, input2, false);
        }

        /// <summary>
        /// Divides the pixels values of two images.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Null checks precede the probe because both Core values are read from the images.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Probe Division object, used only to read back the stored Factor and disposed after
            // the forwarded call.
            using (Zenlelio.Micro.Processing.Division function = new Zenlelio.Micro.Processing.Division())
            {
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Loads the last stored Division parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The stored Factor becomes the explicit factor. Example trace: a stored Factor of
                // 100 makes Division(a, b) identical to Division(a, b, 100, false).
                return Division(input1, input2, function.Factor, interactive);
            }
        }

        #endregion Division

        #region Exponential

        /// <summary>
        /// Makes the exponential function of the input image (x... input)
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Exponential(ZenImage input)
        {
            // No flag: computes the exponential directly without a dialog.
            return Exponential(input, false);
        }

        /// <summary>
        /// Makes the exponential function of the input image (x... input)
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Exponential(ZenImage input, bool interactive)
        {
            // Only one image is needed; a null one is rejected before either path runs.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Unlike the other single-image operations in this class, this interactive branch
            // loads stored parameters into the function before the dialog opens.
            if (interactive)
            {
                // A new Exponential function per dialog call, given the caller's image as its only
                // input.
                Zenlelio.Micro.Processing.Exponential function = new Zenlelio.Micro.Processing.Exponential();
                function.Input = input.Core;

                // The dialog therefore starts from the last stored Exponential parameters, not
                // from anything the caller passes; this overload takes no value to preset.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // The dialog result is returned unchanged, without a new ZenImage wrapper.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: ProcessingCore.Exponential receives only the core image, so no
                // stored parameters are involved here.
                return new ZenImage(ZenProcessing.ProcessingCore.Exponential(input.Core));                
            }
        }

        #endregion Exponential

        #region Inversion

        /// <summary>
        /// Inverts the pixels value of the entire image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">Value subtracted from all pixels. For an 8-bit image, a typical value used is 255.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive inversion dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Inversion(ZenImage input, double operand, bool interactive)
        {
            // The null check guards both the dialog path and the direct path.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // operand is used on both paths: as the dialog's preset or as the direct value.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Inversion function = new Zenlelio.Micro.Processing.Inversion();
                function.Input = input.Core;
                // Presets the dialog's Operand with the caller's value; stored Inversion
                // parameters are ignored here.
                function.Operand = operand;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call: ProcessingCore.Inversion with the core image and operand, wrapped
                // in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Inversion(input.Core, operand));                
            }
        }

        /// <summary>
        /// Inverts the pixels value of the entire image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">Value subtracted from all pixels. For an 8-bit image, a typical value used is 255.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Inversion(ZenImage input, double operand)
        {
            // Operand given, no flag: runs directly without a dialog.
            return Inversion(input, operand, false);
        }

        /// <summary>
        /// Inverts the pixels value of the entire image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Inversion(ZenImage input)
        {
            // No operand, no flag: routes through the last-parameter overload so the stored
            // Inversion operand is used.
            return Inversion(input, false);
        }

        /// <summary>
        /// Inverts the pixels value of the entire image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive inversion dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Inversion(ZenImage input, bool interactive)
        {
            // Checked before input.Core is read for the probe.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Probe Inversion object that only supplies the stored operand; the using block ends
            // after the forwarded call returns.
            using (Zenlelio.Micro.Processing.Inversion function = new Zenlelio.Micro.Processing.Inversion())
            {
                function.Input = input.Core;

                // Loads the last stored Inversion parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // As with AddConstant, Operand comes from MonadicArithmetic; the value is
                // forwarded along with the caller's interactive flag, so a dialog, if requested,
                // opens preset with it.
                return Inversion(input, function.Operand, interactive);
            }            
        }

        #endregion Inversion

        #region Logarithm

        /// <summary>
        /// Applies the natural logarithm on the input image (x' = ln(x) // x... input)
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Logarithm(ZenImage input)
        {
            // No flag: the logarithm is applied directly with no dialog.
            return Logarithm(input, false);
        }

        /// <summary>
        /// Applies the natural logarithm on the input image (x' = ln(x) // x... input)
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Logarithm(ZenImage input, bool interactive)
        {
            // A null image is rejected before either branch.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // This dialog branch sets only the input image; there is no value to preset and stored
            // parameters are not loaded here.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Logarithm function = new Zenlelio.Micro.Processing.Logarithm();
                function.Input = input.Core;

                // The dialog result is passed back as returned by InteractiveFunctionExecute.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: ProcessingCore.Logarithm gets only the core image; the result is
                // wrapped for scripting.
                return new ZenImage(ZenProcessing.ProcessingCore.Logarithm(input.Core));                
            }
        }

        #endregion Logarithm

        #region Maximum

        /// <summary>
        /// Produce the maximum intensity for each pixel of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Maximum dialog is displayed.</param>
        /// <returns>
        /// An image that is the result of the operation.
        /// </returns>
        public ZenImage Maximum(ZenImage input1, ZenImage input2, bool interactive)
        {
            // input1 is checked before input2, so the first missing image named is always input1
            // when both are null.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Neither path takes a parameter beyond the two images.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Maximum function = new Zenlelio.Micro.Processing.Maximum();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct path: ProcessingCore.Maximum with both core images, wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Maximum(input1.Core, input2.Core));                
            }
        }

        /// <summary>
        /// Produce the maximum intensity for each pixel of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Maximum(ZenImage input1, ZenImage input2)
        {
            // No flag: computes the per-pixel maximum at once.
            return Maximum(input1, input2, false);
        }

        #endregion Maximum

        #region Minimum

        /// <summary>
        /// Produce the minimum intensity for each pixel of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Minimum dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Minimum(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Both images are required; the exception names input1 first.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Only the two images are set on either path; there is nothing else to preset.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Minimum function = new Zenlelio.Micro.Processing.Minimum();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct call to ProcessingCore.Minimum with both core images; its result is
                // wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Minimum(input1.Core, input2.Core));
            }
        }

        /// <summary>
        /// Produce the minimum intensity for each pixel of two images.
        /// </summary>
        /// <param name="input1">The first input image.</param>
        /// <param name="input2">The second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Minimum(ZenImage input1, ZenImage input2)
        {
            // No flag: computes the per-pixel minimum directly.
            return Minimum(input1, input2, false);
        }

        #endregion Minimum

        #region Multiplication

        /// <summary>
        /// Multiplies the pixels' values of two images. Optional multiplied by constant factor. Out = In1 * In2 * Factor
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="factor">multiplication factor.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive multiplication dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2, double factor, bool interactive)
        {
            // The null checks come before any processing object is built.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // factor is used on both paths, as the dialog's preset or as the direct argument.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Multiplication function = new Zenlelio.Micro.Processing.Multiplication();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The dialog starts with the caller's factor, not with a stored value.
                function.Factor = factor;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct path: ProcessingCore.Multiplication with both core images and the factor.
                return new ZenImage(ZenProcessing.ProcessingCore.Multiplication(input1.Core, input2.Core, factor));                
            }
        }

        /// <summary>
        /// Multiplies the pixels' values of two images. Optional multiplied by constant factor. Out = In1 * In2 * Factor
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="factor">multiplication factor.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2, double factor)
        {
            // Factor given, no flag: multiplies at once with no dialog.
            return Multiplication(input1, input2, factor, false);
        }

        /// <summary>
        /// Multiplies the pixels' values of two images. Optional multiplied by constant factor. Out = In1 * In2 * Factor
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2)
        {
            // No factor and no flag: goes through the last-parameter overload, so the stored
            // Multiplication Factor scales the product.
            return Multiplication(input1, input2, false);
        }

        /// <summary>
        /// Multiplies the pixels' values of two images. Optional multiplied by constant factor. Out = In1 * In2 * Factor
        /// </summary>
        /// <param name="input1">The first image.</param>
        /// <param name="input2">The second input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive multiplication dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Checked here because both Core values are read for the probe.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Probe Multiplication object, read only for its Factor and disposed after the
            // forwarded call.
            using (Zenlelio.Micro.Processing.Multiplication function = new Zenlelio.Micro.Processing.Multiplication())
            {
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Loads the stored Multiplication parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Forwards the stored Factor. Example trace: a stored Factor of 2 makes
                // Multiplication(a, b) the same as Multiplication(a, b, 2, false).
                return Multiplication(input1, input2, function.Factor, interactive);
            }
        }

        #endregion Multiplication

        #region MultiplyConstant

        /// <summary>
        /// Multiplies each pixel's value of an image by a constant factor.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">The factor used for multiplication.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive multiply constant dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage MultiplyConstant(ZenImage input, double operand, bool interactive)
        {
            // The null check covers both the dialog and direct paths.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // operand is used on both paths: preset in the dialog or applied directly.
            if (interactive)
            {
                Zenlelio.Micro.Processing.MultiplyConstant function = new Zenlelio.Micro.Processing.MultiplyConstant();
                function.Input = input.Core;
                // Presets the dialog's Operand with the caller's value; stored MultiplyConstant
                // parameters play no part here.
                function.Operand = operand;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call: ProcessingCore.MultiplyConstant with the core image and operand,
                // wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.MultiplyConstant(input.Core, operand));                
            }
        }

        /// <summary>
        /// Multiplies each pixel's value of an image by a constant factor.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">The factor used for multiplication.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage MultiplyConstant(ZenImage input, double operand)
        {
            // Operand given, no flag: applied at once.
            return MultiplyConstant(input, operand, false);
        }

        /// <summary>
        /// Multiplies each pixel's value of an image by a constant factor.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage MultiplyConstant(ZenImage input)
        {
            // No operand, no flag: routes through the last-parameter overload, so the stored
            // operand is used.
            return MultiplyConstant(input, false);
        }

        /// <summary>
        /// Multiplies each pixel's value of an image by a constant factor.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive multiply constant dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage MultiplyConstant(ZenImage input, bool interactive)
        {
            // Checked before input.Core is assigned to the probe.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Probe MultiplyConstant object, disposed after the forwarded call returns.
            using (Zenlelio.Micro.Processing.MultiplyConstant function = new Zenlelio.Micro.Processing.MultiplyConstant())
            {
                function.Input = input.Core;

                // Loads the last stored MultiplyConstant parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Operand comes from MonadicArithmetic and is forwarded. Example trace: a stored
                // operand of 1.5 makes MultiplyConstant(img) equal to MultiplyConstant(img, 1.5,
                // false).
                return MultiplyConstant(input, function.Operand, interactive);
            }
        }

        #endregion MultiplyConstant

        #region Negation

        /// <summary>
        /// Negates the intensity of an image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="operand">The max intensity for the image. Usually 255 for 8-bit images, 4095 for 12-bit images, and 65535 for 16-bit images.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive negation dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Negation(ZenImage input, double operand, bool interactive)
        {
            // The null image check comes before the branch.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // operand is used on both paths: as the dialog's preset or as the direct value.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Negation function = new Zenlelio.Micro.Processing.Negation();
                function.Input = input.Core;
                // The dialog starts from the caller's operand; stored Negation parameters are not
                // read on this path.
                function.Operand = operand;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call: ProcessingCore.Negation with the core image and operand, wrapped
                // for scripting.
                return new ZenImage(ZenProcessing.ProcessingCore.Negation(input.Core,operand));                
            }
        }

        /// <summary>
        /// Negates the intensity of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="operand">The max intensity for the image. Usually 255 for 8-bit images, 4095 for 12-bit images, and 65535 for 16-bit images.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Negation(ZenImage input, double operand)
        {
            // Operand given, no flag: negates directly.
            return Negation(input, operand, false);
        }

        /// <summary>
        /// Negates the intensity of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Negation(ZenImage input)
        {
            // No operand and no flag: the stored Negation operand is used through the
            // last-parameter overload.
            return Negation(input, false);
        }

        /// <summary>
        /// Negates the intensity of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive negation dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Negation(ZenImage input, bool interactive)
        {
            // Checked here because input.Core is read for the probe.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Probe Negation object, used only to read back the stored operand.
            using (Zenlelio.Micro.Processing.Negation function = new Zenlelio.Micro.Processing.Negation())
            {
                function.Input = input.Core;

                // Loads the last stored Negation parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Operand comes from MonadicArithmetic and is forwarded with the caller's flag,
                // so with interactive true the dialog opens preset with the stored value.
                return Negation(input, function.Operand, interactive);
            }
        }

        #endregion Negation

        #region Square

        /// <summary>
        /// Squares the intensity of an image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Square(ZenImage input)
        {
            // No flag: squares directly without a dialog.
            return Square(input, false);
        }

        /// <summary>
        /// Squares the intensity of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Square dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Square(ZenImage input, bool interactive)
        {
            // A null image is rejected before either branch.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // The dialog branch sets only the input image; no stored parameters are loaded.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Square function = new Zenlelio.Micro.Processing.Square();
                function.Input = input.Core;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: ProcessingCore.Square gets only the core image; the result is
                // wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Square(input.Core));
            }
        }

        #endregion Square

        #region SquareRoot

        /// <summary>
        /// Square Roots the intensity of an image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage SquareRoot(ZenImage input)
        {
            // No flag: takes the square root directly.
            return SquareRoot(input, false);
        }

        /// <summary>
        /// Square Roots the intensity of an image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="interactive">If set to <c>true</c> an interactive Square Root dialog is displayed.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage SquareRoot(ZenImage input, bool interactive)
        {
            // The null check covers both branches.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // As with Square, only the image is set before the dialog opens.
            if (interactive)
            {
                Zenlelio.Micro.Processing.SquareRoot function = new Zenlelio.Micro.Processing.SquareRoot();
                function.Input = input.Core;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // Direct call to ProcessingCore.SquareRoot with the core image, wrapped for
                // scripting.
                return new ZenImage(ZenProcessing.ProcessingCore.SquareRoot(input.Core));                
            }
        }

        #endregion SquareRoot

        #region Subtraction

        /// <summary>
        /// Subtracts the pixels value of the second image from the first image. 
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="normalization">Normalization mode to be used.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode normalization, bool interactive)
        {
            // input1 is tested first, so it names the exception when both images are null.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Normalization is converted on both paths, with GeneratedScriptingEnumConverter
            // rather than the ScriptingEnumConverter used by Addition, and from ZenNormalizeMode
            // rather than ZenAdditionMode.
            if (interactive)
            {
                // Input is the image subtracted from and Input2 the one subtracted, matching the
                // argument order.
                Zenlelio.Micro.Processing.Subtraction function = new Zenlelio.Micro.Processing.Subtraction();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Presets the dialog with the caller's mode after converting it to the processing
                // enum.
                function.Normalization = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization);

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // Direct path: ProcessingCore.Subtraction gets both core images and the converted
                // mode, and its result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Subtraction(input1.Core, input2.Core, Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(normalization)));                
            }
        }

        /// <summary>
        /// Subtracts the pixels value of the second image from the first image. 
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="normalization">Normalization mode to be used.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode normalization)
        {
            // Mode given, no flag: subtracts directly with no dialog.
            return Subtraction(input1, input2, normalization, false);
        }

        /// <summary>
        /// Subtracts the pixels value of the second image from the first image. 
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2)
        {
            // No mode and no flag: the stored Subtraction normalization decides the result,
            // through the last-parameter overload.
            return Subtraction(input1, input2, false);
        }

        /// <summary>
        /// Subtracts the pixels value of the second image from the first image. 
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="interactive">if set to <c>true</c> The interactive dialog is shown.</param>
        /// <returns>An image that is the result of the operation.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2, bool interactive)
        {
            // Both images are checked before their Core values go to the probe.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Probe Subtraction object, read only for its Normalization and disposed after the
            // forwarded call.
            using (Zenlelio.Micro.Processing.Subtraction function = new Zenlelio.Micro.Processing.Subtraction())
            {
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Loads the last stored Subtraction parameters into the probe.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Converts the stored processing mode back to ZenNormalizeMode with the generated
                // converter, the reverse of the ToBaseEnum call the full overload makes, instead
                // of the name-based Enum.Parse used for Addition.
                Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode mode = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(function.Normalization);

                // Forwards the converted mode together with the caller's flag, so the dialog, if
                // shown, starts from the stored mode.
                return Subtraction(input1, input2, mode, interactive);
            }
        }

        #endregion Subtraction

        #region Parameter objective methods
        /// <summary>
        /// Apply Addition with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.AdditionSetting parameter, bool interactive)
        {
            // Only the two images are checked here; parameter is passed on as given on both paths.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // With a settings object, the dialog is fed the object itself rather than values
            // copied onto the function.
            if (interactive)
            {
                // The Addition function gets only the two images; its other parameters are not set
                // here.
                Zenlelio.Micro.Processing.Addition function = new Zenlelio.Micro.Processing.Addition();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // A fresh map is built per call, keyed by parameter name with a Type as the value.
                System.Collections.Generic.Dictionary<string, object> parameterTypes = new System.Collections.Generic.Dictionary<string, object>();
                // The single entry pairs the name Normalization with the processing-side enum type
                // NormalizeMode; it is the only entry, so no other parameter of the settings
                // object gets a type entry.
                parameterTypes.Add("Normalization", typeof(Zenlelio.Micro.Processing.NormalizeMode));

                // This is the three-argument InteractiveFunctionExecute, taking the function, the
                // settings object and the type map; its result is returned without wrapping.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, parameterTypes);
            }
            else
            {
                // Direct path: the settings object goes to the ProcessingCore.Addition overload
                // that accepts it, and the result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Addition(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Addition with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Addition(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.AdditionSetting parameter)
        {
            // Settings given, no flag: applies them directly with no dialog.
            return Addition(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Subtraction with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.SubtractionSetting parameter, bool interactive)
        {
            // Same checks as the other two-image methods: input1 first, then input2; parameter is
            // not checked.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // The dialog branch sends the settings object along with a name-to-type map, like the
            // Addition settings overload.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Subtraction function = new Zenlelio.Micro.Processing.Subtraction();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // Built fresh per call with one entry for Normalization.
                System.Collections.Generic.Dictionary<string, object> parameterTypes = new System.Collections.Generic.Dictionary<string, object>();
                parameterTypes.Add("Normalization", typeof(Zenlelio.Micro.Processing.NormalizeMode));

                // The function, settings and map are passed together; the dialog result is
                // returned as it is.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, parameterTypes);
            }
            else
            {
                // Direct path: ProcessingCore.Subtraction's settings overload does the work and
                // the result is wrapped.
                return new ZenImage(ZenProcessing.ProcessingCore.Subtraction(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Subtraction with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Subtraction(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.SubtractionSetting parameter)
        {
            // Settings given, no flag: subtracts directly.
            return Subtraction(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Average with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Average(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.AverageSetting parameter, bool interactive)
        {
            // Both images are required before anything is built.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            if (interactive)
            {
                // Average's function gets only the two images here.
                Zenlelio.Micro.Processing.Average function = new Zenlelio.Micro.Processing.Average();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The map holds the same single Normalization entry as for Addition and
                // Subtraction, even though the plain Average overloads take no normalization
                // value.
                System.Collections.Generic.Dictionary<string, object> parameterTypes = new System.Collections.Generic.Dictionary<string, object>();
                parameterTypes.Add("Normalization", typeof(Zenlelio.Micro.Processing.NormalizeMode));

                // Same three-argument InteractiveFunctionExecute call; the result is returned
                // unchanged.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, parameterTypes);
            }
            else
            {
                // Direct path: ProcessingCore.Average's settings overload, wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Average(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Average with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Average(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.AverageSetting parameter)
        {
            // Settings given, no flag: averages directly.
            return Average(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Minimum with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Minimum(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MinimumSetting parameter, bool interactive)
        {
            // Both images are checked, input1 first.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            if (interactive)
            {
                Zenlelio.Micro.Processing.Minimum function = new Zenlelio.Micro.Processing.Minimum();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The same one-entry Normalization map, although the plain Minimum overloads have
                // no normalization argument.
                System.Collections.Generic.Dictionary<string, object> parameterTypes = new System.Collections.Generic.Dictionary<string, object>();
                parameterTypes.Add("Normalization", typeof(Zenlelio.Micro.Processing.NormalizeMode));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, parameterTypes);
            }
            else
            {
                // Direct path: ProcessingCore.Minimum's settings overload; the result is wrapped
                // for scripting.
                return new ZenImage(ZenProcessing.ProcessingCore.Minimum(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Minimum with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Minimum(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MinimumSetting parameter)
        {
            // Settings given, no flag: computes the minimum directly.
            return Minimum(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Maximum with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Maximum(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MaximumSetting parameter, bool interactive)
        {
            // Both images are checked, input1 first.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            if (interactive)
            {
                Zenlelio.Micro.Processing.Maximum function = new Zenlelio.Micro.Processing.Maximum();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The map again holds only the Normalization entry typed as NormalizeMode.
                System.Collections.Generic.Dictionary<string, object> parameterTypes = new System.Collections.Generic.Dictionary<string, object>();
                parameterTypes.Add("Normalization", typeof(Zenlelio.Micro.Processing.NormalizeMode));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, parameterTypes);
            }
            else
            {
                // Direct call to ProcessingCore.Maximum's settings overload, wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Maximum(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Maximum with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Maximum(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MaximumSetting parameter)
        {
            // Settings given, no flag: computes the maximum directly.
            return Maximum(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Combine with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.CombineSetting parameter, bool interactive)
        {
            // Only the images are checked; the settings object is forwarded unchanged.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            // Unlike the five methods above, Combine's dialog path builds no type map.
            if (interactive)
            {
                Zenlelio.Micro.Processing.Combine function = new Zenlelio.Micro.Processing.Combine();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // The two-argument InteractiveFunctionExecute takes just the function and the
                // settings object; its result is returned directly.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                // Direct path: ProcessingCore.Combine's settings overload, wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Combine(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Combine with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Combine(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.CombineSetting parameter)
        {
            // Settings given, no flag: combines directly.
            return Combine(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Division with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.DivisionSetting parameter, bool interactive)
        {
            // Both images must be non-null; parameter is not checked.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            if (interactive)
            {
                Zenlelio.Micro.Processing.Division function = new Zenlelio.Micro.Processing.Division();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // As with Combine, no type map is built; the function and settings go to the
                // two-argument InteractiveFunctionExecute.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                // Direct path: ProcessingCore.Division's settings overload, result wrapped for
                // scripting.
                return new ZenImage(ZenProcessing.ProcessingCore.Division(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Division with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Division(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.DivisionSetting parameter)
        {
            // Settings given, no flag: divides directly.
            return Division(input1, input2, parameter, false);
        }

        /// <summary>
        /// Apply Multiplication with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <param name="interactive">flag to start interactive or call immediately</param>
        /// <returns>Result image.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MultiplicationSetting parameter, bool interactive)
        {
            // Both images are checked before the branch; parameter is passed on as given.
            if (input1 == null)
            {
                throw new System.ArgumentNullException("input1");
            }

            if (input2 == null)
            {
                throw new System.ArgumentNullException("input2");
            }

            if (interactive)
            {
                Zenlelio.Micro.Processing.Multiplication function = new Zenlelio.Micro.Processing.Multiplication();
                function.Input = input1.Core;
                function.Input2 = input2.Core;

                // No type map here either; the function and settings object go straight to
                // InteractiveFunctionExecute.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                // Direct path: ProcessingCore.Multiplication's settings overload, wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Multiplication(input1.Core, input2.Core, parameter));
            }
        }

        /// <summary>
        /// Apply Multiplication with given parameters.
        /// </summary>
        /// <param name="input1">First input image.</param>
        /// <param name="input2">Second input image.</param>
        /// <param name="parameter">Parameter object.</param>
        /// <returns>Result image.</returns>
        public ZenImage Multiplication(ZenImage input1, ZenImage input2, Zenlelio.Micro.Scripting.ProcessingSettings.MultiplicationSetting parameter)
        {
            // Settings given, no flag: multiplies directly with no dialog.
            return Multiplication(input1, input2, parameter, false);
        }

        #endregion Parameter objective methods

    }
}
