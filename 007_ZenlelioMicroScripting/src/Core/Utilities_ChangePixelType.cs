/*
 * Converts an image to another pixel type, either directly or through the interactive dialog. The
 * two-argument overload always runs directly. The three-argument overload rejects a null input,
 * maps the scripting pixel-type enum to the processing enum, and then takes one of two paths. It
 * either fills a processing function object and hands it to the dialog, or it calls the processing
 * core at once and wraps the raw result in a new ZenImage.
 */
using System;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes Change Pixel Type.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="pixelType">Destination pixel type</param>
    /// <returns>Processed image document</returns>
    public ZenImage ChangePixelType(ZenImage input, ZenPixelType pixelType)
    {
      return ChangePixelType(input, pixelType, false);
    }

    /// <summary>
    /// Executes Change Pixel Type.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="pixelType">Destination pixel type</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>Processed image document</returns>
    public ZenImage ChangePixelType(ZenImage input, ZenPixelType pixelType, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (interactive)
      {
        // The function object carries the input and the pixel type into
        // InteractiveFunctionExecute. Its result is returned as is, whereas the direct branch
        // wraps the raw core document itself.
        Zenlelio.Micro.Processing.ChangePixelType function =
          new Zenlelio.Micro.Processing.ChangePixelType
          {
            Input = input.Core,
            PixelType = GeneratedScriptingEnumConverter.ToBaseEnum(pixelType), 
          };

        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        return new ZenImage(ZenProcessing.ProcessingCore.ChangePixelType(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(pixelType)));
      }
    }

  }

}
