/*
 * Developer variant of the multi-resolution recursive pyramid function. It republishes two base
 * settings as common function properties. Its dynamic metadata shows the single-thread setting
 * only while tile-border artifact avoidance is on.
 */
using System.Windows;

namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Processing.Components;
  using Zenlelio.Micro.Reflection;

  [ImageProcessingAttribute(1, 0, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata | AffectedImageParts.Attachments | AffectedImageParts.ImageMetadata, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = true, CanProcessRois = false, SuppressPyramid = true)]
  [FunctionAttribute("MultipleResolutionRecursivePyramidDev", "Publishes the internal parameters of the algorithm.")]
  internal class MultipleResolutionRecursivePyramidDev : MultipleResolutionRecursivePyramid, IDynamicMetadata
  {
    #region other

    /// <summary>
    /// Hides the base property only to attach the function property attribute; reads and writes go
    /// straight to the base value, so both properties always agree.
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
    public new bool AvoidTileBorderArtifacts
    {
      get
      {
        return base.AvoidTileBorderArtifacts;
      }
      set
      {
        base.AvoidTileBorderArtifacts = value;
      }
    }

    [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
    public new bool ForceSingleThreadedExecution
    {
      get
      {
        return base.ForceSingleThreadedExecution;
      }
      set
      {
        base.ForceSingleThreadedExecution = value;
      }
    }

    /// <summary>
    /// The ForceSingleThreadedExecution entry is given the read-only ShowAll mode and is visible
    /// only while AvoidTileBorderArtifacts is true. Collapsed hides it without reserving layout
    /// space, and each metadata update recomputes this.
    /// </summary>
    void IDynamicMetadata.UpdateMetadata()
    {
      var fneeded = Metadata["ForceSingleThreadedExecution"];
      fneeded.ShowAll = ShowAllMode.ReadOnly;
      fneeded.Visibility = AvoidTileBorderArtifacts ? Visibility.Visible : Visibility.Collapsed;
    }

    #endregion
  }
}
