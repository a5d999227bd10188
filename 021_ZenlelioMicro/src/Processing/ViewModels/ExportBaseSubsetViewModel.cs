/*
 * Base for export view models that owns a subset definition view model and keeps it supplied with
 * the current image. The image is pushed once in the constructor and again on every image change.
 * Each push raises a change for SubsetViewModel so that bindings reread it. Changes to the subset
 * string are turned into calls of the overridable OnSubsetStringChanged hook.
 */
using System.ComponentModel;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  /// ViewModel-abstraction used by other viewmodels in the context of export.
  /// Wraps a subsetViewmodel and forwards propertychanged events.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public abstract class ExportBaseSubsetViewModel<T> : ExportBaseViewModel<T>
    where T : ImageProcessingFunction, IBatchableFunction, new() 
  {
    private readonly SubsetStringViewModel subsetViewModel = new SubsetStringViewModel(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportBaseSubsetViewModel{T}"/> class.
    /// </summary>
    /// <param name="functionViewModel">The function view model.</param>
    protected ExportBaseSubsetViewModel(FunctionViewModel functionViewModel) : base(functionViewModel)
    {
      // Hands over the current image before subscribing, so notifications raised by this first
      // push are not forwarded to the hook.
      OnImageChangedCore();
      subsetViewModel.PropertyChanged += SubsetViewModelOnPropertyChanged;
    }

    /// <summary>
    /// Empty hook; derived classes override it to react when the subset string changes.
    /// </summary>
    protected virtual void OnSubsetStringChanged()
    {
    }

    /// <summary> Gets the subset view model. </summary>
    /// <value> The subset view model. </value>
    [NotNull]
    public SubsetStringViewModel SubsetViewModel
    {
      get { return subsetViewModel; }
    }

    /// <summary>
    /// Gets a value indicating whether the specified document is multichannel.
    /// </summary>
    /// <value><c>true</c> if the document is multichannel, <c>false</c> otherwise.</value>
    public bool IsMultichannelDocument
    {
      get
      {
        var imageDokument = Image;
        // False when no image is loaded.
        return (imageDokument != null) && imageDokument.Bounds.IsMultiChannel;
      }
    }

    /// <summary>
    /// Called when <see cref="Image">Image</see> changes. Forwards the current Image to the viewmodel of the subset definition.
    /// </summary>
    protected override void OnImageChanged()
    {
      base.OnImageChanged();
      OnImageChangedCore();
    }

    /// <summary>
    /// Resets the function to its default values.
    /// </summary>
    public override void ResetFunctionParameters()
    {
      // Base parameters are reset first, then the subset definition is set back to the current
      // image's defaults.
      base.ResetFunctionParameters();
      ResetSubsetDefinition();
    }

    /// <summary>
    /// Reset the Subset to the current image defaults.
    /// </summary>
    protected void ResetSubsetDefinition()
    {
      SubsetViewModel.ResetProcessingFunction();
    }

    private void OnImageChangedCore()
    {
      SubsetViewModel.Image = Image;
      OnPropertyChanged("SubsetViewModel");
    }

    /// <summary>
    /// Called when SubsetViewModel has been modified.
    /// </summary>
    private void SubsetViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      // A null or empty property name means that all properties changed, so it is handled like a
      // SubsetString change.
      if (string.IsNullOrEmpty(propertyChangedEventArgs.PropertyName) || (string.CompareOrdinal(propertyChangedEventArgs.PropertyName, "SubsetString") == 0))
      {
        OnSubsetStringChanged();
      }
    }
  }
}
