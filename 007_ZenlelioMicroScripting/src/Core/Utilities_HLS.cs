/*
 * Combines hue, lightness and saturation images into one image, and splits an image into those
 * three components. The structure mirrors the RGB utilities. CombineHls checks each input and then
 * runs through the dialog or directly; its overloads without a pixel type first read the last used
 * output pixel type from a temporary function. SplitHls runs only directly, with an explicit pixel
 * type or one loaded from the last parameters, and returns one ZenImage per document produced.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes CombineHls.
    /// </summary>
    /// <param name="inputHue">Hue image</param>
    /// <param name="inputLightness">Lightness image</param>
    /// <param name="inputSaturation">Saturation image</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineHls(ZenImage inputHue, ZenImage inputLightness, ZenImage inputSaturation, ZenPixelType outputPixelType)
    {
      return this.CombineHls(inputHue, inputLightness, inputSaturation, outputPixelType, false);
    }

    /// <summary>
    /// Executes CombineHls.
    /// </summary>
    /// <param name="inputHue">Hue image</param>
    /// <param name="inputLightness">Lightness image</param>
    /// <param name="inputSaturation">Saturation image</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineHls(ZenImage inputHue, ZenImage inputLightness, ZenImage inputSaturation, ZenPixelType outputPixelType, bool interactive)
    {
      // Checks run in the order hue, lightness, saturation. When several inputs are null, the
      // exception names the first of them in that order.
      if (inputHue == null)
      {
        throw new ArgumentNullException("inputHue");
      }

      if (inputLightness == null)
      {
        throw new ArgumentNullException("inputLightness");
      }

      if (inputSaturation == null)
      {
        throw new ArgumentNullException("inputSaturation");
      }

      if (interactive)
      {
        // Each component image is assigned to its named property, so the layout of the initializer
        // has no effect on which image becomes which component.
        Zenlelio.Micro.Processing.CombineHls function =
          new Zenlelio.Micro.Processing.CombineHls
              {
                  InputHue = inputHue.Core, 
                  InputLightness = inputLightness.Core,
                  InputSaturation = inputSaturation.Core, 
                  OutputPixelType = GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType)
              };

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        // The core takes hue, lightness and saturation by position, matching the public parameter
        // order. Exchanging them would mix up the components.
        return new ZenImage(ZenProcessing.ProcessingCore.CombineHls(inputHue.Core, inputLightness.Core, inputSaturation.Core, GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType)));
      }
    }

    /// <summary>
    /// Executes CombineHls.
    /// </summary>
    /// <param name="inputHue">Hue image</param>
    /// <param name="inputLightness">Lightness image</param>
    /// <param name="inputSaturation">Saturation image</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineHls(ZenImage inputHue, ZenImage inputLightness, ZenImage inputSaturation)
    {
      return CombineHls(inputHue, inputLightness, inputSaturation, false);
    }

    /// <summary>
    /// Executes CombineHls.
    /// </summary>
    /// <param name="inputHue">Hue image</param>
    /// <param name="inputLightness">Lightness image</param>
    /// <param name="inputSaturation">Saturation image</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineHls(ZenImage inputHue, ZenImage inputLightness, ZenImage inputSaturation, bool interactive)
    {
      if (inputHue == null)
      {
        throw new ArgumentNullException("inputHue");
      }

      if (inputLightness == null)
      {
        throw new ArgumentNullException("inputLightness");
      }

      if (inputSaturation == null)
      {
        throw new ArgumentNullException("inputSaturation");
      }
      // This function object is only a carrier for the stored pixel type. It is never passed to
      // any execute call.
      Zenlelio.Micro.Processing.CombineHls function = new Zenlelio.Micro.Processing.CombineHls();
      try
      {
        function.InputHue = inputHue.Core;
        function.InputLightness = inputLightness.Core;
        function.InputSaturation = inputSaturation.Core;
        // The stored settings are loaded only after all three inputs are assigned. The converted
        // pixel type then goes to the five-argument overload together with the caller's
        // interactive flag.
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        return this.CombineHls(inputHue, inputLightness, inputSaturation, GeneratedScriptingEnumConverter.ToScriptingEnum(function.OutputPixelType),interactive);
      }
      finally
      {
        function.Dispose();
      }
    }

    /// <summary>
    /// Executes SplitHls.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <returns>Processed image document</returns>
    public ZenImage[] SplitHls(ZenImage input, ZenPixelType outputPixelType)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      // The length of the result comes from the core. This method does not assume exactly three
      // components.
      ImageDocument[] rawResults = ZenProcessing.ProcessingCore.SplitHls(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType));

      ZenImage[] results = new ZenImage[rawResults.Length];
      // Documents are wrapped one for one and in order. With an empty core result, the returned
      // array is empty as well.
      for (int i = 0; i < rawResults.Length; i++)
      {
        results[i] = new ZenImage(rawResults[i]);
      }
      return results;
    }


    /// <summary>
    /// Executes SplitHls.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Processed image document</returns>
    public ZenImage[] SplitHls(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      Zenlelio.Micro.Processing.SplitHls function = new Zenlelio.Micro.Processing.SplitHls();
      try
      {
        function.Input = input.Core;
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        // The loaded pixel type is read and converted before the finally block disposes the
        // temporary function.
        return this.SplitHls(input, GeneratedScriptingEnumConverter.ToScriptingEnum(function.OutputPixelType));
      }
      finally
      {
        function.Dispose();
      }
    }
  }
}
