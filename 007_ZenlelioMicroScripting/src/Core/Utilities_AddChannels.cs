/*
 * Merges the channels of two images into one new image. Both inputs must be non-null and are
 * checked first input first; the processing core's result document is wrapped in a new ZenImage,
 * with no interactive form and no stored setting.
 */
using System;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes AddChannels.
    /// </summary>
    /// <param name="input1">First input image</param>
    /// <param name="input2">Second input image</param>
    /// <returns>Processed image document</returns>
    public ZenImage AddChannels(ZenImage input1, ZenImage input2)
    {

      if (input1 == null)
      {
        throw new ArgumentNullException("input1");
      }
      if (input2 == null)
      {
        throw new ArgumentNullException("input2");
      }

      return new ZenImage(ZenProcessing.ProcessingCore.AddChannels(input1.Core, input2.Core));
    }
  }
}
