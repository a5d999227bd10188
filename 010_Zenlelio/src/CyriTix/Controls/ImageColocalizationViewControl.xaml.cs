/*
 * Hosts a colocalization viewer in three panes: scatter plot, image and result table. When a
 * viewer is assigned, each pane gets its own view model from the colocalization model. Visibility
 * changes activate or deactivate the viewer. While the control is loaded it listens to the
 * viewer's ShowTable changes to collapse or restore the table row, remembering the row's height in
 * between. Status bar data sources are looked up by name only when an application context exists.
 */
namespace CyriTix.Controls
{
  using Zenlelio.Micro;
  using System.Windows;

  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.CoreControls;
  using CyriTix.ViewModels;
  using Zenlelio.Micro.Reflection;

  /// <summary>Interaction logic for ImageColocalizationViewControl.xaml</summary>
  [ViewControl("ImageColocalizationViewModel", typeof(ImageColocalizationViewModel))]
  public partial class ImageColocalizationViewControl : ViewControl
  {
    /// <summary>
    /// Height of the table row just before it was last hidden; stays 0 until the first hide.
    /// </summary>
    private double tableHeight;

    /// <summary>
    /// Stays null without an application context, or when the dictionary entry is not an
    /// IDataSource.
    /// </summary>
    private Zenlelio.Micro.Interfaces.IDataSource statusBarPixelPositionX;
    private Zenlelio.Micro.Interfaces.IDataSource statusBarPixelPositionY;
    private Zenlelio.Micro.Interfaces.IDataSource statusBarPixelValue;

    /// <summary>
    /// Parameterless constructor for XAML creation; chains with a null viewer.
    /// </summary>
    public ImageColocalizationViewControl()
      : this(null)
    {
    }    

    /// <summary>stores the position of the current mouse postion in the scatterplot</summary>
    private CyriTix.View.PixelPositionInfo pixelPositionInfo = new CyriTix.View.PixelPositionInfo();

    public ImageColocalizationViewControl(ImageColocalizationViewModel viewer)
      : base(viewer)
    {
      this.InitializeComponent();

      if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
      {
        statusBarPixelPositionX = Zenlelio.Micro.ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as Zenlelio.Micro.Interfaces.IDataSource;
        statusBarPixelPositionY = Zenlelio.Micro.ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as Zenlelio.Micro.Interfaces.IDataSource;
        statusBarPixelValue = Zenlelio.Micro.ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as Zenlelio.Micro.Interfaces.IDataSource;
      }
    }

    public CyriTix.View.PixelPositionInfo PixelPositionInfo
    {
      get { return this.pixelPositionInfo; }
    }

    private ImageColocalizationViewModel InternalViewer
    {
      get { return this.Viewer as ImageColocalizationViewModel; }
    }

    /// <summary>
    /// The base handler runs first. A null new viewer leaves the panes with their previous sources,
    /// and a non-colocalization viewer is handed to all three panes unchanged.
    /// </summary>
    protected override void OnViewerChanged(Zenlelio.Micro.ViewerBase oldViewer, ViewerBase newViewer)
    {
      base.OnViewerChanged(oldViewer, newViewer);

      if (newViewer != null)
      {
        this.imagePane.Activate();
        this.scatterPlot.Activate();
        if (newViewer is ImageColocalizationViewModel)
        {
          ImageColocalizationViewModel newColocViewer = newViewer as ImageColocalizationViewModel;
          this.imagePane.Source = newColocViewer.ImagePaneView;
          this.scatterPlot.Source = newColocViewer.ScatterPlotView;
          // The as-cast gives the table pane null when ColocTableView is not a
          // DataDisplayViewModel.
          this.tablePane.Source = newColocViewer.ColocTableView as Zenlelio.Micro.Data.Views.DataDisplayViewModel;

          // Set only after all three sources are wired.
          newColocViewer.FocusOnImagePane = true;
        }
        else
        {
          this.imagePane.Source = newViewer;
          this.scatterPlot.Source = newViewer;
          this.tablePane.Source = newViewer;
        }
      }
    }

    /// <summary>
    /// Activates the viewer when the control becomes visible and deactivates it when hidden.
    /// </summary>
    private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      ImageColocalizationViewModel viewer = this.InternalViewer;
      if (viewer == null)
      {
        return;
      }

      if (this.IsVisible)
      {
        viewer.Activate();
      }
      else
      {
        viewer.Deactivate();
      }
    }

    /// <summary>
    /// The subscription made here keeps the viewer referencing this control until OnUnloaded
    /// removes it. Both methods must resolve the same viewer through DataContext.
    /// </summary>
    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.DataContext == null)
      {
        return;
      }

      ViewInfo view = this.DataContext as ViewInfo;
      ImageColocalizationViewModel viewer = view.Viewer as ImageColocalizationViewModel;
      if (viewer == null)
      {
        return;
      }

      viewer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnViewPropertyChanged);
    }

    /// <summary>
    /// Reads the viewer from DataContext rather than from sender and reacts only to ShowTable.
    /// </summary>
    private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (this.DataContext == null)
      {
        return;
      }

      ViewInfo view = this.DataContext as ViewInfo;
      ImageColocalizationViewModel viewer = view.Viewer as ImageColocalizationViewModel;
      if (viewer == null)
      {
        return;
      }

      if (e.PropertyName == "ShowTable")
      {
        // Re-arrange views according to user choice (showing or hiding the table)
        this.row0.Height = new GridLength(1, GridUnitType.Star);
        // ActualHeight must be captured before switching to Auto, because after that the row takes
        // its content's size.
        if (viewer.ShowTable == false)
        {
          // Remember table height
          tableHeight = this.row2.ActualHeight;

          this.row2.Height = new GridLength(1, GridUnitType.Auto);
        }
        else
        {
          // Restores the remembered height. Before the first hide tableHeight is 0, so the height
          // is derived instead: with row 0 at 600 px the table gets 600 / 2.5 = 240 px.
          this.row2.Height = new GridLength(tableHeight != 0 ? tableHeight : this.row0.ActualHeight / 2.5);
        }
      }
    }

    /// <summary>
    /// Removes the handler added in OnLoaded; delegate equality on target and method lets a new
    /// delegate instance match it.
    /// </summary>
    private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.DataContext == null)
      {
        return;
      }

      ViewInfo view = this.DataContext as ViewInfo;
      ImageColocalizationViewModel viewer = view.Viewer as ImageColocalizationViewModel;
      if (viewer == null)
      {
        return;
      }

      viewer.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnViewPropertyChanged);
    }
  }
}
