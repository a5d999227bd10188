/*
 * Grid-row view model for a single non-control parameter. It provides fixed star widths for the
 * name and value columns, show-all mode flags and UI ids taken from metadata and the name, and a
 * ViewIsVisible flag with a hook for subclasses.
 */
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  using Reflection;

  public class SingleFunctionParameterViewModel : FunctionPropertyViewModel
  {
    /// <summary>
    /// Star sizing splits the width 55 to 100, so the name column gets about 35 percent.
    /// </summary>
    static readonly GridLength NameColumnWidth  = new GridLength( 55, GridUnitType.Star );
    static readonly GridLength ValueColumnWidth = new GridLength( 100, GridUnitType.Star );

    bool viewIsVisible;

    public SingleFunctionParameterViewModel([NotNull] IFunctionProperty functionProperty) : base(functionProperty)
    {}

    public virtual bool IsEnabled
    {
      // Editable exactly when the property is writable, unless a subclass overrides it.
      get { return CanWrite; }
    }

    #region visual-related properties

    public GridLength PropertyNameColumnWidth
    {
      get { return NameColumnWidth; }
    }

    public GridLength PropertyValueColumnWidth
    {
      get { return ValueColumnWidth; }
    }

    #region for ShowAll (all-in-one) mode

    public bool NeedsAdvancedContent
    {
      // Advanced and ExpandedAdvanced both need advanced content; only Advanced marks it as
      // inverted.
      get { return (ShowAllMode == ShowAllMode.ExpandedAdvanced) || (ShowAllMode == ShowAllMode.ShowInAdvMode); }
    }

    public bool IsAdvancedContentInverted
    {
      get { return ShowAllMode == ShowAllMode.ShowInAdvMode; }
    }

    public string AdvancedContentUid
    {
      // Example: a parameter named Radius yields FuncProps_Radius_AdvUID.
      get { return "FuncProps_" + Name + "_AdvUID"; }
    }

    public string PropertyNameTextBlockUid
    {
      get { return "FuncProps_" + Name + "_TextBlockUID"; }
    }

    public ShowAllMode ShowAllMode
    {
      get { return Metadata.ShowAll; }
    }

    #endregion

    public bool ViewIsVisible
    {
      get { return viewIsVisible; }
      set { if (value != viewIsVisible)
          {
            viewIsVisible = value;
            // Subclasses react in the hook before bindings are told of the change.
            OnViewIsVisibleChanged();
            OnPropertyChanged( "ViewIsVisible" );
          }
      }
    }

    protected virtual void OnViewIsVisibleChanged()
    {}

    #endregion
  }
}
