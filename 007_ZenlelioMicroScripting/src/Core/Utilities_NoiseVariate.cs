/*
 * Adds generated noise to an image at a given signal-to-noise ratio and distribution. Overloads
 * with explicit values map the scripting distribution enum and run either directly or through the
 * dialog. Overloads without values load the last used ratio and distribution into a temporary
 * function and forward them. A further pair takes a NoiseVariateSetting object instead of separate
 * values and passes it untouched to the processing core or the dialog.
 */
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Scripting.ProcessingSettings;
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="signalToNoiseRatio">Signal to noise ratio.</param>
    /// <param name="distribution">Noise type.</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input, double signalToNoiseRatio, ZenDistributionType distribution)
    {
      return this.NoiseVariate(input, signalToNoiseRatio, distribution, false);
    }

    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="signalToNoiseRatio">Signal to noise ratio.</param>
    /// <param name="distribution">Noise type.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input, double signalToNoiseRatio, ZenDistributionType distribution, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (interactive)
      {
        // All three values are set on the function before the dialog runs. The ratio is copied as
        // given, and the distribution is mapped to the processing enum.
        Zenlelio.Micro.Processing.NoiseVariate function = new Zenlelio.Micro.Processing.NoiseVariate { Input = input.Core, Distribution = GeneratedScriptingEnumConverter.ToBaseEnum(distribution), SignalToNoiseRatio = signalToNoiseRatio };

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        // No range check is made on the ratio here. Zero, negative or NaN values reach the
        // processing core as given.
        return new ZenImage(ZenProcessing.ProcessingCore.NoiseVariate(input.Core, signalToNoiseRatio, GeneratedScriptingEnumConverter.ToBaseEnum(distribution)));
      }
    }

    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input)
    {
      return NoiseVariate(input, false);
    }

    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }
      Zenlelio.Micro.Processing.NoiseVariate function = new Zenlelio.Micro.Processing.NoiseVariate();
      try
      {
        function.Input = input.Core;
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
        // Both values are read from the loaded function before it is disposed. The distribution is
        // converted back to the scripting enum so the explicit overload can convert it forward
        // again.
        return NoiseVariate(input, function.SignalToNoiseRatio, GeneratedScriptingEnumConverter.ToScriptingEnum(function.Distribution), interactive);
      }
      finally
      {
        function.Dispose();
      }
    }

    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="parameter">Custom parameter set, returned by a initialization.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input, NoiseVariateSetting parameter, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (interactive)
      {
        // Only Input is set on the function. The ratio and distribution come from the parameter
        // object, which InteractiveFunctionExecute receives alongside it.
        Zenlelio.Micro.Processing.NoiseVariate function = new Zenlelio.Micro.Processing.NoiseVariate { Input = input.Core };
        Dictionary<string, object> enumerationMap = new Dictionary<string, object>();
        // This gives InteractiveFunctionExecute the processing enum type for the member named
        // Distribution. No other member gets an entry.
        enumerationMap.Add("Distribution", typeof(DistributionType));

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, enumerationMap);
      }
      else
      {
        // Binds the core NoiseVariate overload that takes the settings as an object.
        return new ZenImage(ZenProcessing.ProcessingCore.NoiseVariate(input.Core, parameter));
      }
    }

    /// <summary>
    /// Executes NoiseVariate.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="parameter">Custom parameter set, returned by a initialization.</param>
    /// <returns>Processed image document</returns>
    public ZenImage NoiseVariate(ZenImage input, NoiseVariateSetting parameter)
    {
      return NoiseVariate(input, parameter, false);
    }
  }
}
