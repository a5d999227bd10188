/*
 * Exposes geometric image transforms to scripts: mirror, flip, rotate, resample, shift and
 * orthogonal view. Each one hands the input image's core object to the shared
 * ZenProcessing.ProcessingCore and returns the result as a ZenImage. Every method with an
 * interactive flag has two paths. The dialog path fills a processing function object and passes it
 * to InteractiveFunctionExecute; the direct path calls the matching core method. Overloads without
 * explicit values read the last used settings through InitializeWithLastParameters and forward
 * them to the full overload. Scripting enums and processing enums are converted into each other by
 * member name with Enum.Parse.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro.Scripting.Enumerations;
    using Zenlelio.Micro.Scripting.ProcessingSettings;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;

    /// <summary>
    /// Collection of all Instructions that are related to 'Transformation/Geometric' 
    /// This class is not derived from <see cref="MarshalValueObject"/>
    /// </summary>
    public class TransformationGeometric : StandardOleMarshalObject
    {
        #region Instructions with specific settings and mandatory input image

        #region Mirror

        /// <summary>
        /// Mirrors the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="parameter">Setting of the instruction</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The mirrored result image</returns>
        public ZenImage Mirror(ZenImage input, MirrorSetting parameter, bool interactive)
        {
            // Checked before either path, so a null input fails here with ArgumentNullException
            // instead of failing later when input.Core is read.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // The dialog path returns what InteractiveFunctionExecute returns without further
            // wrapping. The direct path wraps the core result in a new ZenImage.
            if (interactive)
            {
                // The new function object only gets the input. The setting object is not copied
                // onto it here; it is passed to the executor alongside it.
                var function = new Zenlelio.Micro.Processing.Mirror();
                function.Input = input.Core;

                // Maps the function's property name Dimension3rd to the enum type that property
                // holds. The map travels with the setting object; the fourth executor argument is
                // null in every call in this class.
                var dict = new Dictionary<string, object>();
                dict.Add("Dimension3rd", typeof(ThirdProcessingDimension));
                
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, dict, null);
            }

            // Direct path: the setting object goes straight to the core Mirror overload that
            // accepts it, with no dialog and no stored settings involved.
            return new ZenImage(ZenProcessing.ProcessingCore.Mirror(input.Core, parameter));
        }

        /// <summary>
        /// Non-interactive shorthand. It is the same as passing false, so it also gets the null
        /// check.
        /// </summary>
        public ZenImage Mirror(ZenImage input, MirrorSetting parameter)
        {
            return this.Mirror(input, parameter, false);
        }

        #endregion
        #region Rotate

        /// <summary>
        /// Rotates the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="parameter">Setting of the instruction</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The rotated result image</returns>
        public ZenImage Rotate(ZenImage input, RotateSetting parameter, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Same pattern as Mirror: the function is bound to the input, and the setting object
            // and the Dimension3rd type map are passed separately to the executor.
            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Rotate();
                function.Input = input.Core;

                var dict = new Dictionary<string, object>();
                dict.Add("Dimension3rd", typeof(ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, dict, null);
            }

            // Direct path with the RotateSetting passed unchanged to the core Rotate overload that
            // takes a setting object.
            return new ZenImage(ZenProcessing.ProcessingCore.Rotate(input.Core, parameter));
        }

        public ZenImage Rotate(ZenImage input, RotateSetting parameter)
        {
            return this.Rotate(input, parameter, false);
        }

        #endregion
        #region Resample

        /// <summary>
        /// Resamples the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="parameter">Setting of the instruction</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The resampled result image</returns>
        public ZenImage Resample(ZenImage input, ResampleSetting parameter, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Resample();
                function.Input = input.Core;

                var dict = new Dictionary<string, object>();
                // Resample maps Interpolation as well as Dimension3rd; both are enum-typed
                // properties of the Resample function, as the explicit overload below shows by
                // setting function.Interpolation.
                dict.Add("Interpolation", typeof(Interpolation));
                dict.Add("Dimension3rd", typeof(ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, dict, null);
            }

            // Direct path: the ResampleSetting goes unchanged to the core Resample overload that
            // takes a setting object.
            return new ZenImage(ZenProcessing.ProcessingCore.Resample(input.Core, parameter));
        }

        public ZenImage Resample(ZenImage input, ResampleSetting parameter)
        {
            return this.Resample(input, parameter, false);
        }

        #endregion
        #region Shift

        /// <summary>
        /// Shifts the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="parameter">Setting of the instruction</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The shifted result image</returns>
        public ZenImage Shift(ZenImage input, ShiftSetting parameter, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Shift();
                function.Input = input.Core;

                var dict = new Dictionary<string, object>();
                // Only Dimension3rd is mapped for Shift; the explicit Shift overload below sets no
                // other enum property on this function.
                dict.Add("Dimension3rd", typeof(ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, dict, null);
            }

            // Direct path with the ShiftSetting passed unchanged to the core Shift overload.
            return new ZenImage(ZenProcessing.ProcessingCore.Shift(input.Core, parameter));
        }

        public ZenImage Shift(ZenImage input, ShiftSetting parameter)
        {
            return this.Shift(input, parameter, false);
        }

        #endregion
        #endregion

        #region Instructions with input image and simple parameters

        #region Flip Horizontal

        /// <summary>
        /// Flip Horizontal (mirror at y-axis) the input image and returns the result
        /// This instruction cannot be used interactive
        /// </summary>
        /// <param name="input">The input image</param>
        /// <returns>The flipped resultimage</returns>
        public ZenImage FlipHorizontal(ZenImage input)
        {
            // Fixed mode FlipHorizontal with third dimension None. It takes no settings and reads no
            // stored settings, so the result never depends on the last used Mirror settings.
            return new ZenImage(ZenProcessing.ProcessingCore.Mirror(input.Core, MirrorMode.FlipHorizontal, ThirdProcessingDimension.None));
        }

        #endregion
        #region Flip Vertical

        /// <summary>
        /// Flip Vertical (mirror at x-axis) the input image and returns the result
        /// This instruction cannot be used interactive
        /// </summary>
        /// <param name="input">The input image</param>
        /// <returns>The flipped resultimage</returns>
        public ZenImage FlipVertical(ZenImage input)
        {
            // Same as FlipHorizontal but with mode FlipVertical. The two flips differ only in this
            // axis.
            return new ZenImage(ZenProcessing.ProcessingCore.Mirror(input.Core, MirrorMode.FlipVertical, ThirdProcessingDimension.None));
        }

        #endregion
        #region Mirror

        /// <summary>
        /// Mirrors the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="mode">mirror axis determination</param>
        /// <param name="dimension3rd">third dimension</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The mirrored result image</returns>
        public ZenImage Mirror(ZenImage input, ZenMirrorMode mode, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Null check first, then the dialog or direct path, both driven only by mode and
            // dimension3rd.
            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Mirror();
                function.Input = input.Core;
                // Stored settings are loaded first and then Mode and Dimension3rd are overwritten.
                // In the opposite order the stored values would replace the caller's arguments.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Enum.Parse converts by member name. If mode's name is FlipHorizontal, it becomes
                // MirrorMode.FlipHorizontal, so each ZenMirrorMode name must also exist in
                // MirrorMode, otherwise Parse throws ArgumentException.
                function.Mode = (MirrorMode)System.Enum.Parse(typeof(MirrorMode), mode.ToString());
                function.Dimension3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());

                // All values now sit on the function object, so no setting object and no type map
                // are passed.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, null);
            }

            // Same name-based conversion as the dialog path, done here because this core Mirror
            // overload takes the processing enums directly.
            var dimension3rdFunc = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());
            var mirrorMode = (MirrorMode)System.Enum.Parse(typeof(MirrorMode), mode.ToString());
            return new ZenImage(ZenProcessing.ProcessingCore.Mirror(input.Core, mirrorMode, dimension3rdFunc));
        }

        public ZenImage Mirror(ZenImage input, ZenMirrorMode mode, ZenThirdProcessingDimension dimension3rd)
        {
            return this.Mirror(input, mode, dimension3rd, false);
        }

        /// <summary>
        /// Runs non-interactively with the last used mirror settings by way of the bool overload.
        /// </summary>
        public ZenImage Mirror(ZenImage input)
        {
            return this.Mirror(input, false);
        }

        public ZenImage Mirror(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Temporary function used only to read the stored settings. Because the return is
            // inside the block, it is disposed after the nested Mirror call has finished.
            using (var function = new Zenlelio.Micro.Processing.Mirror())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Converts in the reverse direction, processing enum to scripting enum, so the
                // values can pass through the public overload. A stored MirrorMode.FlipVertical
                // becomes the ZenMirrorMode member with the same name.
                var mode = (ZenMirrorMode)System.Enum.Parse(typeof(ZenMirrorMode), function.Mode.ToString());
                var dimension3rd = (ZenThirdProcessingDimension)System.Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());

                // With interactive true, the full overload builds a second function, loads the
                // stored settings again and applies these same values, so the dialog opens with
                // the last used settings.
                return this.Mirror(input, mode, dimension3rd, interactive);
            }
        }

        #endregion
        #region OrthoView

        /// <summary>
        /// Computes an OrthoView of the input image according to the parameters and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="viewDirection">computes OrthoView in this direction</param>
        /// <param name="start">Starting position</param>
        /// <param name="size">Size of the section</param>
        /// <param name="method">projection method</param>
        /// <param name="isotropic">isotropic</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The OrthoView Image</returns>
        public ZenImage OrthoView(ZenImage input, ZenViewDirection viewDirection, int start, int size, ZenProjectionMethod method, bool isotropic, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // The dialog path loads the stored settings and then overwrites every value passed in,
            // so only properties not set below keep their stored values.
            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.OrthoView();
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // start and size are passed on unchanged; nothing in this method checks them
                // against the image's extent or sign.
                function.Start = start;
                function.Size = size;
                function.Isotropic = isotropic;
                // The processing enums live in the Primitives namespace and are converted by
                // member name like the other enums in this class.
                function.ViewDirection = (Zenlelio.Micro.Processing.Primitives.ViewDirection)System.Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ViewDirection), viewDirection.ToString());
                function.Method = (Zenlelio.Micro.Processing.Primitives.ProjectionMethod)System.Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ProjectionMethod), method.ToString());

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, null);
            }

            var viewDir = (Zenlelio.Micro.Processing.Primitives.ViewDirection)System.Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ViewDirection), viewDirection.ToString());
            var proMethod = (Zenlelio.Micro.Processing.Primitives.ProjectionMethod)System.Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ProjectionMethod), method.ToString());

            // The core call takes its arguments in the same order as this method: direction,
            // start, size, projection method, isotropic.
            return new ZenImage(ZenProcessing.ProcessingCore.OrthoView(input.Core, viewDir, start, size, proMethod, isotropic));
        }

        public ZenImage OrthoView(ZenImage input, ZenViewDirection viewDirection, int start, int size, ZenProjectionMethod method, bool isotropic)
        {
            return this.OrthoView(input, viewDirection, start, size, method, isotropic, false);
        }

        /// <summary>
        /// Non-interactive OrthoView with the last used direction, section, method and isotropic
        /// flag.
        /// </summary>
        public ZenImage OrthoView(ZenImage input)
        {
            return this.OrthoView(input, false);
        }

        public ZenImage OrthoView(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Temporary function that only supplies stored settings; it is disposed after the
            // forwarded call returns.
            using (var function = new Zenlelio.Micro.Processing.OrthoView())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Both enums go from processing to scripting form by name, so that the values can
                // be routed through the public overload.
                var method = (ZenProjectionMethod)System.Enum.Parse(typeof(ZenProjectionMethod), function.Method.ToString());
                var viewDirection = (ZenViewDirection)System.Enum.Parse(typeof(ZenViewDirection), function.ViewDirection.ToString());

                // Start, Size and Isotropic are plain values and are forwarded directly from the
                // function object without conversion.
                return this.OrthoView(input, viewDirection, function.Start, function.Size, method, function.Isotropic, interactive);
            }
        }

        #endregion
        #region Resample

        /// <summary>
        /// Resamples the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="forceSizes">force sizes</param>
        /// <param name="interpolation">image interpolation</param>
        /// <param name="dimension3rd">third dimension</param>
        /// <param name="shiftX">shift in horizontal direction</param>
        /// <param name="shiftY">shift in vertical direction</param>
        /// <param name="shift3rd">shift in third dimension</param>
        /// <param name="scaleX">scale in horizontal direction</param>
        /// <param name="scaleY">scale in vertical direction</param>
        /// <param name="scale3rd">scale in third dimension</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The resampled result image</returns>
        public ZenImage Resample(ZenImage input, bool forceSizes, ZenInterpolation interpolation, ZenThirdProcessingDimension dimension3rd, 
            double shiftX, double shiftY, double shift3rd, double scaleX, double scaleY, double scale3rd, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Resample();
                function.Input = input.Core;
                function.UpdateMetadata(); //Very Important!!! for correct setting of 3rd dimension and channel count! 

                // Stored settings are loaded after the metadata update. The explicit arguments
                // below then overwrite them, so the caller's values always win.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Every public Resample value is assigned. Properties left untouched keep the
                // loaded stored values.
                function.ForceSizes = forceSizes;
                function.Dimension3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());
                function.Interpolation = (Interpolation)System.Enum.Parse(typeof(Interpolation), interpolation.ToString());

                function.ShiftX = shiftX;
                function.ShiftY = shiftY;
                function.Shift3rd = shift3rd;
                function.ScaleX = scaleX;
                function.ScaleY = scaleY;
                function.Scale3rd = scale3rd;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, null);
            }

            // The direct path converts both enums by name before the call; an unmatched name
            // throws before any resampling starts.
            var interP = (Interpolation)System.Enum.Parse(typeof(Interpolation), interpolation.ToString());
            var dim3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());

            // The core call takes the scales before the shifts, the reverse of this method's
            // order. For example, scaleX arrives as the fourth core argument and shiftX as the
            // seventh.
            return new ZenImage(ZenProcessing.ProcessingCore.Resample(input.Core, forceSizes, interP, scaleX, scaleY, scale3rd, shiftX, shiftY, shift3rd, dim3rd));
        }

        public ZenImage Resample(ZenImage input, bool forceSizes, ZenInterpolation interpolation, ZenThirdProcessingDimension dimension3rd,
            double shiftX, double shiftY, double shift3rd, double scaleX, double scaleY, double scale3rd)
        {
            return this.Resample(input, forceSizes, interpolation, dimension3rd, shiftX, shiftY, shift3rd, scaleX, scaleY, scale3rd, false);
        }

        /// <summary>
        /// 2D shorthand: third dimension None, with shift3rd and scale3rd set to 0, run
        /// non-interactively. For example, shiftX 1, shiftY 2, scaleX 0.5 and scaleY 0.5 reach the
        /// full overload with both third-dimension values set to 0.
        /// </summary>
        public ZenImage Resample(ZenImage input, bool forceSizes, ZenInterpolation interpolation, double shiftX, double shiftY, double scaleX, double scaleY)
        {
            return this.Resample(input, forceSizes, interpolation, ZenThirdProcessingDimension.None, shiftX, shiftY, 0, scaleX, scaleY, 0);
        }

        /// <summary>
        /// Same 2D defaults as the overload above, but the interactive flag is forwarded so the
        /// dialog can be shown.
        /// </summary>
        public ZenImage Resample(ZenImage input, bool forceSizes, ZenInterpolation interpolation, double shiftX, double shiftY, double scaleX, double scaleY, bool interactive)
        {
            return this.Resample(input, forceSizes, interpolation, ZenThirdProcessingDimension.None, shiftX, shiftY, 0, scaleX, scaleY, 0, interactive);
        }

        /// <summary>
        /// Non-interactive Resample with all last used values, including the third-dimension ones.
        /// </summary>
        public ZenImage Resample(ZenImage input)
        {
            return this.Resample(input, false);
        }

        public ZenImage Resample(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            using (var function = new Zenlelio.Micro.Processing.Resample())
            {
                function.Input = input.Core;
                function.UpdateMetadata(); //Very Important!!! for correct setting of 3rd dimension and channel count! 

                // As in the full overload, the metadata update comes before the stored settings
                // are loaded, and the values read below come from after that load.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                // Interpolation and Dimension3rd are converted to scripting enums by name; all six
                // shift and scale values are forwarded as they are.
                var interpol = (ZenInterpolation)System.Enum.Parse(typeof(ZenInterpolation), function.Interpolation.ToString());
                var dimension3rd = (ZenThirdProcessingDimension)System.Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                
                return this.Resample(input, function.ForceSizes, interpol, dimension3rd, 
                    function.ShiftX, function.ShiftY, function.Shift3rd, function.ScaleX, function.ScaleY, function.Scale3rd, interactive);
            }
        }

        #endregion
        #region Rotate

        /// <summary>
        /// Rotates the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="dimension3rd">third dimension</param>
        /// <param name="interpolation">interpolation</param>
        /// <param name="centerX">horizontal rotation center</param>
        /// <param name="centerY">vertical rotation center</param>
        /// <param name="center3rd">3rd dimension rotation center</param>
        /// <param name="angleX">rotation angle around x-axis</param>
        /// <param name="angleY">rotation angle around y-axis</param>
        /// <param name="angle">rotation angle around z-axis</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The rotated result image</returns>
        public ZenImage Rotate(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenInterpolation interpolation, double centerX, double centerY, double center3rd, double angleX, double angleY, double angle, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }
            
            if (interactive)
            {
                // Same fill order as the other dialog paths: bind input, update metadata, load
                // stored settings, then apply the caller's values.
                var function = new Zenlelio.Micro.Processing.Rotate();
                function.Input = input.Core;
                function.UpdateMetadata(); //Very Important!!! for correct setting of 3rd dimension and channel count! 

                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                function.Dimension3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());
                function.Interpolation = (Interpolation)System.Enum.Parse(typeof(Interpolation), interpolation.ToString());

                // The three-part center and all three angles are set explicitly. In the dialog
                // only the properties not assigned here keep their stored values.
                function.CenterX = centerX;
                function.CenterY = centerY;
                function.Center3rd = center3rd;
                function.AngleX = angleX;
                function.AngleY = angleY;
                function.Angle = angle;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, null);
            }

            // Both enums are converted by name before the direct call, so a name missing from the
            // processing enum throws first.
            var intTn = (Interpolation)System.Enum.Parse(typeof(Interpolation), interpolation.ToString());
            var dim3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());

            // The core call takes the angles before the centers, the reverse of this method's
            // order, and gets a fixed false as its second argument that no parameter here
            // controls.
            return new ZenImage(ZenProcessing.ProcessingCore.Rotate(input.Core, false, intTn, angleX, angleY, angle, centerX, centerY, center3rd, dim3rd));
        }

        public ZenImage Rotate(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenInterpolation interpolation, double centerX, double centerY, double center3rd, double angleX, double angleY, double angle)
        {
            return this.Rotate(input, dimension3rd, interpolation, centerX, centerY, center3rd, angleX, angleY, angle, false);
        }

        /// <summary>
        /// Non-interactive Rotate with the last used interpolation, third dimension, centers and
        /// angles.
        /// </summary>
        public ZenImage Rotate(ZenImage input)
        {
            return this.Rotate(input, false);
        }

        public ZenImage Rotate(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Temporary function used only to read the stored rotation settings; it is disposed
            // after the forwarded call returns.
            using (var function = new Zenlelio.Micro.Processing.Rotate())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                var interpolation = (ZenInterpolation)System.Enum.Parse(typeof(ZenInterpolation), function.Interpolation.ToString());
                var dimension3rd = (ZenThirdProcessingDimension)System.Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());
                
                // All nine stored values are forwarded in the public parameter order (dimension,
                // interpolation, centers, angles); the full overload reorders them for the core
                // call.
                return this.Rotate(input, dimension3rd, interpolation, function.CenterX, function.CenterY, function.Center3rd, function.AngleX, function.AngleY, function.Angle, interactive);
            }
        }

        #endregion
        #region Shift

        /// <summary>
        /// Shifts the input image according to the parameter and returns the result
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="dimension3rd">third dimension</param>
        /// <param name="shiftX">shift in X</param>
        /// <param name="shiftY">shift in Y</param>
        /// <param name="shift3rd">shift in 3rd dimension</param>
        /// <param name="interactive">show ZEN's instruction implementation dialog (true) or do not show (false). </param>
        /// <returns>The shifted result image</returns>
        public ZenImage Shift(ZenImage input, ZenThirdProcessingDimension dimension3rd, double shiftX, double shiftY, double shift3rd, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive)
            {
                var function = new Zenlelio.Micro.Processing.Shift();
                function.Input = input.Core;
                function.UpdateMetadata(); //Very Important!!! for correct setting of 3rd dimension! 

                // Stored settings are loaded after the metadata update and are then overwritten by
                // the four explicit values below.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                function.Dimension3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());
                function.ShiftX = shiftX;
                function.ShiftY = shiftY;
                function.Shift3rd = shift3rd;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, null);
            }

            // Only the third-dimension enum needs converting; the three shifts are plain doubles.
            var dim3rd = (ThirdProcessingDimension)System.Enum.Parse(typeof(ThirdProcessingDimension), dimension3rd.ToString());

            // The core Shift takes the shifts in X, Y, third-dimension order, followed by the
            // dimension.
            return new ZenImage(ZenProcessing.ProcessingCore.Shift(input.Core, shiftX, shiftY, shift3rd, dim3rd));
        }

        public ZenImage Shift(ZenImage input, ZenThirdProcessingDimension dimension3rd, double shiftX, double shiftY, double shift3rd)
        {
            return this.Shift(input, dimension3rd, shiftX, shiftY, shift3rd, false);
        }

        /// <summary>
        /// Non-interactive Shift with the last used third dimension and shifts.
        /// </summary>
        public ZenImage Shift(ZenImage input)
        {
            return this.Shift(input , false);
        }

        public ZenImage Shift(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Temporary function that only provides the stored shift settings; it is disposed once
            // the forwarded call has returned.
            using (var function = new Zenlelio.Micro.Processing.Shift())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

                var dimension3rd = (ZenThirdProcessingDimension)System.Enum.Parse(typeof(ZenThirdProcessingDimension), function.Dimension3rd.ToString());

                // Forwards the stored shifts together with the converted dimension, so with
                // interactive true the dialog opens with the same values.
                return this.Shift(input, dimension3rd, function.ShiftX, function.ShiftY, function.Shift3rd, interactive);
            }
        }

        #endregion

        #endregion
    }
}
