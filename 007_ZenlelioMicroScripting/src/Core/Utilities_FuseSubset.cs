/*
 * Writes a subset image back into a target image. GetSubsetString reads the subset description
 * stored with a subset image. The FuseSubset overloads check both images and call the processing
 * core's two-input fuse with a subset string. Without a string, a temporary two-input function
 * receives both images, is filled with the last used parameters, and its Subset value is
 * forwarded. In interactive mode the settings dialog shared with the exports is shown first, and
 * cancelling it raises OperationCanceledException.
 */
using Zenlelio.Micro.Processing;
using CyriTix;
using System;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Gets the subset string of an image with subset.
    /// </summary>
    /// <param name="subsetImage">Image with subset.</param>
    /// <returns>Subset string.</returns>
    public string GetSubsetString(ZenImage subsetImage)
    {
      if (subsetImage == null)
      {
        throw new ArgumentNullException("subsetImage");
      }

      // This is a static call on the processing function type, so no function object is created or
      // disposed here.
      return Zenlelio.Micro.Processing.FuseSubset.GetSubsetString(subsetImage.Core);
    }

    /// <summary>
    /// Executes FuseSubset.
    /// </summary>
    /// <param name="targetImage">The target image.</param>
    /// <param name="subsetImage">The subset with image.</param>
    /// <param name="subset">The subset.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage FuseSubset(ZenImage targetImage, ZenImage subsetImage, string subset, bool interactive)
    {
      // subsetImage is checked before targetImage, so when both are null the exception names
      // subsetImage.
      if (subsetImage == null)
      {
        throw new ArgumentNullException("subsetImage");
      }

      if (targetImage == null)
      {
        throw new ArgumentNullException("targetImage");
      }

      if (interactive)
      {
        Zenlelio.Micro.Processing.FuseSubset function = new Zenlelio.Micro.Processing.FuseSubset { Input = subsetImage.Core, SubsetString = subset };

        // InitializeSetting shows the dialog around a single-input FuseSubset function built from
        // the subset image. A null result means the dialog left no controls, and the function has
        // then already been disposed.
        if (InitializeSetting(function, subsetImage) == null)
        {
          throw new OperationCanceledException();
        }

        // The subset string is read from the single-input function after the dialog returns. The
        // trailing false is passed the same way in both branches.
        return new ZenImage(ZenProcessing.ProcessingCore.FuseSubset2In(targetImage.Core, subsetImage.Core, function.SubsetString, false));
      }
      else
      {
        return new ZenImage(ZenProcessing.ProcessingCore.FuseSubset2In(targetImage.Core, subsetImage.Core, subset, false));
      }
    }

    /// <summary>
    /// Executes FuseSubset.
    /// </summary>
    /// <param name="targetImage">The target image.</param>
    /// <param name="subsetImage">The subset with image.</param>
    /// <param name="subset">The subset.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage FuseSubset(ZenImage targetImage, ZenImage subsetImage, string subset)
    {
      return this.FuseSubset(targetImage, subsetImage, subset, false);
    }

    /// <summary>
    /// Executes FuseSubset.
    /// </summary>
    /// <param name="targetImage">The target image.</param>
    /// <param name="subsetImage">The subset with image.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage FuseSubset(ZenImage targetImage, ZenImage subsetImage)
    {
      return this.FuseSubset(targetImage, subsetImage, false);
    }

    /// <summary>
    /// Executes FuseSubset.
    /// </summary>
    /// <param name="targetImage">The target image.</param>
    /// <param name="subsetImage">The subset with image.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage FuseSubset(ZenImage targetImage, ZenImage subsetImage, bool interactive)
    {
      if (subsetImage == null)
      {
        throw new ArgumentNullException("subsetImage");
      }

      if (targetImage == null)
      {
        throw new ArgumentNullException("targetImage");
      }

      Zenlelio.Micro.Processing.FuseSubset2In function = new Zenlelio.Micro.Processing.FuseSubset2In();
      try
      {
        function.SubsetImage = subsetImage.Core;
        function.TargetImage = targetImage.Core;        
        // Both images are assigned before the last parameters are loaded. Subset is then read
        // before the finally block disposes the function.
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

        // Forwarding keeps the caller's interactive flag. With true, the loaded Subset becomes the
        // starting SubsetString of the dialog's function.
        return this.FuseSubset(targetImage, subsetImage, function.Subset, interactive);
      }
      finally
      {
        function.Dispose();
      }
    }
  }
}
