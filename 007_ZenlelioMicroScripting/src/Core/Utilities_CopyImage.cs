/*
 * Duplicates an image: after rejecting a null input, it asks the processing core for a copy of the
 * underlying document and wraps that copy in a new ZenImage, with no interactive form.
 */
using System;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes Copy Image.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Processed image document</returns>
    public ZenImage CopyImage(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      return new ZenImage(ZenProcessing.ProcessingCore.CopyImage(input.Core));
    }
  }
}
