/*
 * Converts an image between colour models. Overloads with an explicit model follow the same steps
 * as the pixel-type conversion: null check, enum mapping, then the dialog or a direct call.
 * Overloads without a model first build a temporary processing function on the input and let the
 * processing core fill it with the last used parameters. They then read its model back as a
 * scripting enum and pass it to the explicit overload, so a script repeats the previous settings.
 */
using System;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes Color Conversion.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="model">Color conversion model to use</param>
    /// <returns>Processed image document</returns>
    public ZenImage ColorConversion(ZenImage input, ZenColorConversionModel model)
    {
      return ColorConversion(input, model, false);
    }

    /// <summary>
    /// Executes Color Conversion.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="model">Color conversion model to use</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage ColorConversion(ZenImage input, ZenColorConversionModel model, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (interactive)
      {
        Zenlelio.Micro.Processing.ColorConversion function =
          new Zenlelio.Micro.Processing.ColorConversion
              {
                Input = input.Core,
                Model = GeneratedScriptingEnumConverter.ToBaseEnum(model)
              };

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        // The core method here is spelled ColourConversion. The mapped model goes in unchanged,
        // and the result document is wrapped in a new ZenImage.
        return new ZenImage(ZenProcessing.ProcessingCore.ColourConversion(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(model)));
      }
    }

    /// <summary>
    /// Executes Color Conversion.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Processed image document</returns>
    public ZenImage ColorConversion(ZenImage input)
    {
      return ColorConversion(input, false);
    }

    /// <summary>
    /// Executes Color Conversion.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage ColorConversion(ZenImage input, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }
      Zenlelio.Micro.Processing.ColorConversion function = new Zenlelio.Micro.Processing.ColorConversion();
      try
      {
        function.Input = input.Core;
        // This runs after Input is assigned and before Model is read. Reading Model any earlier
        // would give whatever the function held before loading, not the last used model.
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        // The model is converted from the processing enum back to the scripting enum only so the
        // explicit overload can convert it forward again. The caller's interactive flag is passed
        // through unchanged.
        return this.ColorConversion(input, GeneratedScriptingEnumConverter.ToScriptingEnum(function.Model), interactive);
      }
      finally
      {
        // The temporary function is disposed even when the forwarded call throws. Only its Model
        // value outlives it.
        function.Dispose();
      }
    }
  }
}
