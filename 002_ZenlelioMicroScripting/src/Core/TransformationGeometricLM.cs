/*
 * Exposes channel alignment and z-stack alignment to scripts by translating scripting enums into
 * the processing library's enums and calling the shared light-microscopy processing core. Each
 * alignment has four overloads that all end in the six-argument form. The short forms either pass
 * interactive as false or read the last-used parameters from a temporary function object and
 * convert them back into scripting enums. The six-argument form either configures a function
 * object for the interactive panel or calls the core directly and wraps the result in a new
 * ZenImage. All enum translation goes by member name, so each scripting enum must share its member
 * names with its processing counterpart.
 */
using System;

using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Container Class for Geometric transformations.
    /// </summary>
    public class TransformationGeometricLM : TransformationGeometric
    {
        #region ChannelAlignment
        /// <summary>
        /// Shifts the image data along the 3. dimension(Z or time), which is regarded as the multi channel like dimension seperately(RGB).
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="dimension3rd">Select the 3rd dimension, i.e. "Z".</param>
        /// <param name="registrationMethod">Select a registration method.</param>
        /// <param name="interpolation">Select an interpolation.</param>
        /// <param name="quality">The registration quality.</param>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ChannelAlignment(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenRegistrationMethod registrationMethod, ZenInterpolation interpolation, ZenRegistrationQuality quality, bool interactive)
        {
            // Interactive mode hands a configured function object to the panel instead of
            // computing the result here; the image comes back from InteractiveFunctionExecute.
            if (interactive == true)
            {
                Zenlelio.Micro.Processing.ChannelAlignment ch = new Processing.ChannelAlignment();
                ch.Input = input.Core;
                // Stored last-used parameters are loaded first so that the four explicit values
                // set below override them, while any other settings on the function keep their
                // stored values; swapping this order would discard the caller's arguments.
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(ch);

                // Conversion goes through the member name: ToString gives for example "Z", and
                // Enum.Parse looks up that name in the processing enum; a name absent from the
                // target type makes Enum.Parse throw ArgumentException.
                ch.Dimension3rd = (Processing.ThirdProcessingDimension)Enum.Parse(typeof(Processing.ThirdProcessingDimension), dimension3rd.ToString());
                ch.RegistrationMethod = (Processing.Primitives.RegistrationMethod)Enum.Parse(typeof(Processing.Primitives.RegistrationMethod), registrationMethod.ToString());
                ch.Interpolation = (Processing.Numerics.Interpolation)Enum.Parse(typeof(Processing.Numerics.Interpolation), interpolation.ToString());
                ch.Quality = (Processing.Primitives.RegistrationQuality)Enum.Parse(typeof(Processing.Primitives.RegistrationQuality), quality.ToString());

                // The panel's result is returned as is, without the wrapping done in the
                // non-interactive branch.
                return ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(ch);
            }
            else
            {
                // Same name-based conversion as the interactive branch, but into locals for the
                // direct core call.
                Processing.Primitives.RegistrationMethod _registrationMethod = (Processing.Primitives.RegistrationMethod)Enum.Parse(typeof(Processing.Primitives.RegistrationMethod), registrationMethod.ToString());
                Processing.Numerics.Interpolation _Interpolation = (Processing.Numerics.Interpolation)Enum.Parse(typeof(Processing.Numerics.Interpolation), interpolation.ToString());
                Processing.Primitives.RegistrationQuality _quality = (Processing.Primitives.RegistrationQuality)Enum.Parse(typeof(Processing.Primitives.RegistrationQuality), quality.ToString());
                Processing.ThirdProcessingDimension _Dimension3rd = (Processing.ThirdProcessingDimension)Enum.Parse(typeof(Processing.ThirdProcessingDimension), dimension3rd.ToString());

                // The core takes the dimension as its last argument, unlike this method's
                // parameter order, and its raw result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessingLM.ProcessingCore.ChannelAlignment(input.Core, _registrationMethod, _Interpolation, _quality, _Dimension3rd));
            }
        }

        /// <summary>
        /// Shifts the image data along the 3. dimension(Z or time), which is regarded as the multi channel like dimension seperately(RGB).
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="dimension3rd">Select the 3rd dimension, i.e. "Z".</param>
        /// <param name="registrationMethod">Select a registration method.</param>
        /// <param name="interpolation">Select an interpolation.</param>
        /// <param name="quality">The registration quality.</param>        
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ChannelAlignment(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenRegistrationMethod registrationMethod, ZenInterpolation interpolation, ZenRegistrationQuality quality)
        {
            // Shorthand that always runs without the panel.
            return ChannelAlignment(input, dimension3rd, registrationMethod, interpolation, quality, false);
        }

        /// <summary>
        /// Shifts the image data along the 3. dimension(Z or T), which is regarded as the multi channel like dimension seperately(RGB)..
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ChannelAlignment(ZenImage input)
        {
            // Uses the stored last-used parameters and skips the panel.
            return ChannelAlignment(input, false);
        }

        /// <summary>
        /// Shifts the image data along the 3. dimension(Z or time), which is regarded as the multi channel like dimension seperately(RGB)..
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ChannelAlignment(ZenImage input, bool interactive)
        {
            // The function object only carries the stored parameters; it is disposed in finally
            // whether the nested call returns or throws.
            Processing.ChannelAlignment channelAlignment = new Processing.ChannelAlignment();
            try
            {
                channelAlignment.Input = input.Core;
                // The input is attached before the stored parameters are loaded, the same order
                // the six-argument overload uses.
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(channelAlignment);

                // Reverse direction of the name mapping: processing values become scripting enums
                // so the full overload can translate them back; a stored value whose name has no
                // scripting counterpart makes Enum.Parse throw here.
                ZenRegistrationMethod _registrationMethod = (ZenRegistrationMethod)Enum.Parse(typeof(ZenRegistrationMethod), channelAlignment.RegistrationMethod.ToString());
                ZenInterpolation _Interpolation = (ZenInterpolation)Enum.Parse(typeof(ZenInterpolation), channelAlignment.Interpolation.ToString());
                ZenRegistrationQuality _quality = (ZenRegistrationQuality)Enum.Parse(typeof(ZenRegistrationQuality), channelAlignment.Quality.ToString());
                ZenThirdProcessingDimension _Dimension3rd = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), channelAlignment.Dimension3rd.ToString());

                // With interactive true, the full overload builds a second function object of its
                // own, so this one is never the object shown in the panel.
                return ChannelAlignment(input, _Dimension3rd, _registrationMethod, _Interpolation, _quality, interactive);
            }
            finally
            {
                // Disposal runs only after the nested call has produced its image, so this
                // object's values stay readable until then.
                channelAlignment.Dispose();
            }
        }
        #endregion ChannelAlignment

        #region Z-Stack Alignment
        /// <summary>
        /// Align image series along 3.dimension taking care about multi dimensional image series
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="dimension3rd">Select the 3rd dimension, i.e. "Z".</param>
        /// <param name="registrationMethod">Select a registration method.</param>
        /// <param name="interpolation">Select an interpolation.</param>
        /// <param name="quality">The registration quality.</param>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ZStackAlignment(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenRegistrationMethod registrationMethod, ZenInterpolation interpolation, ZenRegistrationQuality quality, bool interactive)
        {
            // Mirrors the six-argument channel alignment, but uses the z-stack alignment function
            // and core call.
            if (interactive == true)
            {
                Zenlelio.Micro.Processing.ZStackAlignment ch = new Processing.ZStackAlignment();
                ch.Input = input.Core;
                // As in channel alignment, stored parameters are loaded before the explicit values
                // overwrite them.
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(ch);

                ch.Dimension3rd = (Processing.ThirdProcessingDimension)Enum.Parse(typeof(Processing.ThirdProcessingDimension), dimension3rd.ToString());
                ch.RegistrationMethod = (Processing.Primitives.RegistrationMethod)Enum.Parse(typeof(Processing.Primitives.RegistrationMethod), registrationMethod.ToString());
                ch.Interpolation = (Processing.Numerics.Interpolation)Enum.Parse(typeof(Processing.Numerics.Interpolation), interpolation.ToString());
                ch.Quality = (Processing.Primitives.RegistrationQuality)Enum.Parse(typeof(Processing.Primitives.RegistrationQuality), quality.ToString());

                // The panel's result is returned without further wrapping.
                return ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(ch);
            }
            else
            {
                // Name-based conversion into processing enums for the direct core call; an
                // unmatched name throws ArgumentException.
                Processing.Primitives.RegistrationMethod _registrationMethod = (Processing.Primitives.RegistrationMethod)Enum.Parse(typeof(Processing.Primitives.RegistrationMethod), registrationMethod.ToString());
                Processing.Numerics.Interpolation _Interpolation = (Processing.Numerics.Interpolation)Enum.Parse(typeof(Processing.Numerics.Interpolation), interpolation.ToString());
                Processing.Primitives.RegistrationQuality _quality = (Processing.Primitives.RegistrationQuality)Enum.Parse(typeof(Processing.Primitives.RegistrationQuality), quality.ToString());
                Processing.ThirdProcessingDimension _Dimension3rd = (Processing.ThirdProcessingDimension)Enum.Parse(typeof(Processing.ThirdProcessingDimension), dimension3rd.ToString());

                // The dimension is passed last to the core, and the raw result is wrapped in a new
                // ZenImage.
                return new ZenImage(ZenProcessingLM.ProcessingCore.ZStackAlignment(input.Core, _registrationMethod, _Interpolation, _quality, _Dimension3rd));
            }
        }

        /// <summary>
        /// Align image series along 4.dimension taking care about multi dimensional image series
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="dimension3rd">Select the 3rd dimension, i.e. "Z".</param>
        /// <param name="registrationMethod">Select a registration method.</param>
        /// <param name="interpolation">Select an interpolation.</param>
        /// <param name="quality">The registration quality.</param>        
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ZStackAlignment(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenRegistrationMethod registrationMethod, ZenInterpolation interpolation, ZenRegistrationQuality quality)
        {
            // Shorthand that always skips the panel.
            return ZStackAlignment(input, dimension3rd, registrationMethod, interpolation, quality, false);
        }

        /// <summary>
        /// Align image series along 4.dimension(Z or time), taking care about multi dimensional image series
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ZStackAlignment(ZenImage input)
        {
            // Aligns with the stored last-used parameters and no panel.
            return ZStackAlignment(input, false);
        }

        /// <summary>
        /// Align image series along 4.dimension(Z or time), taking care about multi dimensional image series
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>Returns the aligned image. </returns>
        public ZenImage ZStackAlignment(ZenImage input, bool interactive)
        {
            // Temporary carrier for the stored parameters, disposed in finally even if alignment
            // throws.
            Zenlelio.Micro.Processing.ZStackAlignment zStackAlignment = new Processing.ZStackAlignment();
            try
            {
                zStackAlignment.Input = input.Core;
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(zStackAlignment);

                // Processing values are mapped back to scripting enums by name so the full
                // overload can convert them forward again.
                ZenRegistrationMethod _registrationMethod = (ZenRegistrationMethod)Enum.Parse(typeof(ZenRegistrationMethod), zStackAlignment.RegistrationMethod.ToString());
                ZenInterpolation _Interpolation = (ZenInterpolation)Enum.Parse(typeof(ZenInterpolation), zStackAlignment.Interpolation.ToString());
                ZenRegistrationQuality _quality = (ZenRegistrationQuality)Enum.Parse(typeof(ZenRegistrationQuality), zStackAlignment.Quality.ToString());
                ZenThirdProcessingDimension _Dimension3rd = (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), zStackAlignment.Dimension3rd.ToString());

                // In interactive mode the full overload creates its own function object for the
                // panel rather than reusing this one.
                return ZStackAlignment(input, _Dimension3rd, _registrationMethod, _Interpolation, _quality, interactive);
            }
            finally
            {
                zStackAlignment.Dispose();
            }
        }
        #endregion Z-Stack Alignment
    }
}
