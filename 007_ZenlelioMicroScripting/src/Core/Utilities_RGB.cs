/*
 * Builds a colour image from separate red, green and blue images, and splits a colour image back
 * into per-channel images. CombineRgb follows the pattern of the other utilities: three null
 * checks, then the dialog or a direct core call. Its pair of overloads without a pixel type takes
 * that value from the last used parameters. SplitRgb has no interactive form; it calls the core
 * and wraps each returned document. Every temporary function is disposed once its loaded value has
 * been read.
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
    /// Executes CombineRgb.
    /// </summary>
    /// <param name="inputRed">Red image</param>
    /// <param name="inputGreen">Green image</param>
    /// <param name="inputBlue">Blue image</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineRgb(ZenImage inputRed, ZenImage inputGreen, ZenImage inputBlue, ZenPixelType outputPixelType)
    {
      return this.CombineRgb(inputRed, inputGreen, inputBlue, outputPixelType, false);
    }

    /// <summary>
    /// Executes CombineRgb.
    /// </summary>
    /// <param name="inputRed">Red image</param>
    /// <param name="inputGreen">Green image</param>
    /// <param name="inputBlue">Blue image</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineRgb(ZenImage inputRed, ZenImage inputGreen, ZenImage inputBlue, ZenPixelType outputPixelType, bool interactive)
    {
      // Inputs are checked in the order red, green, blue. When several are null, the exception
      // names the first of them in that order.
      if (inputRed == null)
      {
        throw new ArgumentNullException("inputRed");
      }

      if (inputGreen == null)
      {
        throw new ArgumentNullException("inputGreen");
      }

      if (inputBlue == null)
      {
        throw new ArgumentNullException("inputBlue");
      }

      if (interactive)
      {
        // The initializer lists the images in a different order from the parameters. Each image
        // still goes to its own named property, so the channel assignment does not depend on that
        // order.
        Zenlelio.Micro.Processing.CombineRgb function =
          new Zenlelio.Micro.Processing.CombineRgb
              {
                 InputBlue = inputBlue.Core,
                 InputGreen = inputGreen.Core, 
                 InputRed = inputRed.Core,
                 OutputPixelType = GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType)
              };

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        // The direct call takes red, green and blue by position. Exchanging arguments here would
        // exchange colour channels in the output.
        return new ZenImage(ZenProcessing.ProcessingCore.CombineRgb(inputRed.Core, inputGreen.Core, inputBlue.Core, GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType)));
      }
    }

    /// <summary>
    /// Executes CombineRgb.
    /// </summary>
    /// <param name="inputRed">Red image</param>
    /// <param name="inputGreen">Green image</param>
    /// <param name="inputBlue">Blue image</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineRgb(ZenImage inputRed, ZenImage inputGreen, ZenImage inputBlue)
    {
      return CombineRgb(inputRed, inputGreen, inputBlue, false);
    }

    /// <summary>
    /// Executes CombineRgb.
    /// </summary>
    /// <param name="inputRed">Red image</param>
    /// <param name="inputGreen">Green image</param>
    /// <param name="inputBlue">Blue image</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage CombineRgb(ZenImage inputRed, ZenImage inputGreen, ZenImage inputBlue, bool interactive)
    {
      if (inputRed == null)
      {
        throw new ArgumentNullException("inputRed");
      }

      if (inputGreen == null)
      {
        throw new ArgumentNullException("inputGreen");
      }

      if (inputBlue == null)
      {
        throw new ArgumentNullException("inputBlue");
      }
      // This function object only supplies the last used output pixel type. It is never passed to
      // any execute call.
      Zenlelio.Micro.Processing.CombineRgb function = new Zenlelio.Micro.Processing.CombineRgb();
      try
      {
        function.InputBlue = inputBlue.Core;
        function.InputGreen = inputGreen.Core;
        function.InputRed = inputRed.Core;
        // All three inputs are set first. OutputPixelType is read after loading and converted to
        // the scripting enum for the five-argument overload.
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        return this.CombineRgb(inputRed, inputGreen, inputBlue, GeneratedScriptingEnumConverter.ToScriptingEnum(function.OutputPixelType),interactive);
      }
      finally
      {
        function.Dispose();
      }
    }

    /// <summary>
    /// Executes SplitRgb.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="outputPixelType">Destination pixel type</param>
    /// <returns>Processed image document</returns>
    public ZenImage[] SplitRgb(ZenImage input, ZenPixelType outputPixelType)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      // The core returns an array of raw image documents. Its length is used as is, so the number
      // of results is whatever the core produces.
      var rawResults = ZenProcessing.ProcessingCore.SplitRgb(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(outputPixelType));

      var results = new ZenImage[rawResults.Length];
      // Each raw document is wrapped in its own ZenImage at the same index, so results[i] belongs
      // to rawResults[i]. An empty core result gives an empty array.
      for (var i = 0; i < rawResults.Length; i++)
      {
        results[i] = new ZenImage(rawResults[i]);
      }

      return results;
    }

    /// <summary>
    /// Executes SplitRgb.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Processed image document</returns>
    public ZenImage[] SplitRgb(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      Zenlelio.Micro.Processing.SplitRgb function = new Zenlelio.Micro.Processing.SplitRgb();
      try
      {
        function.Input = input.Core;
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        // Only the pixel type comes from the last used parameters. The split itself always goes
        // through the direct overload, never the dialog.
        return this.SplitRgb(input, GeneratedScriptingEnumConverter.ToScriptingEnum(function.OutputPixelType));
      }
      finally
      {
        function.Dispose();
      }
    }
  }
}
