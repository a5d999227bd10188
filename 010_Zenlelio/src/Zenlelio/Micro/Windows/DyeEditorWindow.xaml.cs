/*
 * Lets the user edit a dye collection in a window whose DataContext is a DyeEditorViewModel built
 * around a copy of that collection. Routed application commands bound in the XAML pass through
 * RoutedCommandCanExecute and RoutedCommandExecuted to ApplicationCommandManager. The one
 * exception is a Close with no parameter, which closes the window itself. Dropped data is handed
 * to the Open command. Closing raises Close with the CancelEventArgs as its parameter, so the
 * manager handles it. OnClosed disposes the view model and detaches the Loaded handler hooked up
 * in the constructor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Windows
{
  /// <summary>
  /// Interaction logic for DyeEditorWindow.xaml
  /// </summary>
  [Window("DyeEditorWindow", false)]
  public partial class DyeEditorWindow
  {
    #region Constructors

    /// <summary>
    /// Chooses the first user dye collection, or null when there is no application context or the
    /// list is empty. Because || short-circuits, DyeManager is never queried when Current is null.
    /// </summary>
    public DyeEditorWindow()
      : this(
        Application.ApplicationContext.Current == null || DyeManager.Instance.UserDyesCollections.Count == 0
        ? null
        : DyeManager.Instance.UserDyesCollections[0])
    {
    }

    public DyeEditorWindow(Purl.Net.Exeml.ExemlCollection data)
    {
        // A null collection yields a new empty one. Otherwise the view model receives the result
        // of CreateDeepCopy rather than the caller's instance.
        this.DataContext = (data == null ? new DyeEditorViewModel(new Purl.Net.Exeml.ExemlCollection()) : new DyeEditorViewModel(data.CreateDeepCopy()));
        this.InitializeComponent();
        // This must follow InitializeComponent, because dyeSelectionControl is created there and
        // would still be null before it.
        this.Loaded += new RoutedEventHandler(dyeSelectionControl.DyeEditorWindow_Loaded);
    }

    #endregion // Constructors

    #region Public Properties

    /// <summary>
    /// Gets a value that represents if the window is currently the 
    /// main window of an application.
    /// </summary>
    public bool IsStandalone
    {
      get
      {
        // True only when this instance is the application's MainWindow.
        return (this == System.Windows.Application.Current.MainWindow);
      }
    }

    #endregion //Public Properties

    #region Overrides

    /// <summary>
    /// Raises the <see cref="Window.Closed"/> event.
    /// </summary>
    /// <param name="e"><see cref="EventArgs"/> that contains the event data.</param>
    protected override void OnClosed(EventArgs e)
    {
        DyeEditorViewModel dyeEditorViewModel = this.DataContext as DyeEditorViewModel;
        if (dyeEditorViewModel != null)
        {
            dyeEditorViewModel.Dispose();
        }
        
        // Removing a freshly created delegate works because delegates compare equal when their
        // target and method match.
        this.Loaded -= new RoutedEventHandler(dyeSelectionControl.DyeEditorWindow_Loaded);
        
        base.OnClosed(e);
    }

    #endregion //Overrides

    #region Protected/Private Methods

    /// <summary>
    /// Can Drop an object on this window.
    /// </summary>
    /// <param name="obj">Object which has to be dropped.</param>
    /// <returns>True if object can be dropped.</returns>
    protected virtual bool CanDrop(IDataObject obj)
    {
      // Asks the Open command, with the dropped data as its parameter and this window as target,
      // so the answer comes from the CanExecute routing for Open.
      return ApplicationCommands.Open.CanExecute(obj, this);
    }

    /// <summary>
    /// Makes dropping of objects on this window.
    /// </summary>
    /// <param name="obj">Object which has to be dropped.</param>
    protected virtual void DropObject(IDataObject obj)
    {
      ApplicationCommands.Open.Execute(obj, this);
    }

    #endregion //Protected/Private Methods

    #region Handlers

    /// <summary>
    /// Handles the routed command <see cref="System.Windows.Input.ApplicationCommands"/> 
    /// that was raised and calls the appropriate command handler.
    /// </summary>
    /// <remarks>
    /// If a command has been raised and wants to be launched is determinded 
    /// by the method <see cref="Zenlelio.Micro.Application.ApplicationCommandManager.CanInvokeRoutedCommand"/>.
    /// </remarks>
    /// <remarks>
    /// The <paramref name="e"/> argument contains the handled commands.
    /// </remarks>
    /// <seealso cref="Zenlelio.Micro.Application.ApplicationCommandManager.InvokeRoutedCommand"/>
    /// <param name="sender">Data of the sending object.</param>
    /// <param name="e"><see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> that contains the event data.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
    private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // If the element that started the command is not visible, it is made visible before the
      // command runs.
      FrameworkElement fe = e.OriginalSource as FrameworkElement;
      if (fe != null && !fe.IsVisible)
      {
        fe.Visibility = Visibility.Visible;
      }

      if (!e.Handled)
      {
        // The previous override cursor is saved and restored in the finally block, so it comes
        // back even if the handler throws.
        Cursor old = Mouse.OverrideCursor;

        Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;

        try
        {
          // OnClosing sends Close with a non-null CancelEventArgs parameter, so that call goes to
          // the manager. Calling Close again while the window is closing would throw in WPF.
          if (e.Command == ApplicationCommands.Close && e.Parameter == null)
          {
            this.Close();
          }
          else
          {
            Application.ApplicationCommandManager.InvokeRoutedCommand(sender, e);
          }
        }
        finally
        {
          Mouse.OverrideCursor = old;
        }
      }
      // Always handle command so we can use tunneling
      e.Handled = true;
    }

    /// <summary>
    /// Handles the routed command <see cref="System.Windows.Input.ApplicationCommands"/> 
    /// that was raised and checks if the appropriate command handler can launched.
    /// </summary>
    /// <remarks>
    /// If a command has been raised and wants to be launched is determinded 
    /// by the method <see cref="Zenlelio.Micro.Application.ApplicationCommandManager.CanInvokeRoutedCommand"/>.
    /// </remarks>
    /// <param name="sender">Data of the sending object.</param>
    /// <param name="e"><see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> that contains the event data.</param>
    /// <seealso cref="Zenlelio.Micro.Application.ApplicationCommandManager.CanInvokeRoutedCommand"/>
    private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Only unhandled queries reach the manager, which sets CanExecute. The event is then marked
      // handled either way.
      if (!e.Handled)
      {
        Zenlelio.Micro.Application.ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
      }
      // Always handle command so we can use tunneling
      e.Handled = true;
    }

    private void OnPreviewDragOver(object sender, DragEventArgs e)
    {
      IDataObject obj = e.Data;

      if (obj != null && this.CanDrop(obj))
      {
        // Marks the drag as a copy only when Open accepts the data. Otherwise the event is left
        // for the default drag handling.
        e.Effects = DragDropEffects.Copy;

        e.Handled = true;
      }
    }

    private void OnPreviewDrop(object sender, DragEventArgs e)
    {
      IDataObject obj = e.Data;

      // The same CanDrop test as on drag-over, so a drop runs Open only for data the drag-over
      // accepted.
      if (obj != null && this.CanDrop(obj))
      {
        this.DropObject(obj);

        e.Handled = true;
      }
    }

    /// <summary>
    /// Routes window closing through the Close command with the cancel arguments as parameter,
    /// leaving cancellation to the command handler.
    /// </summary>
    private void OnClosing(object sender, CancelEventArgs e)
    {
        ApplicationCommands.Close.Execute(e, this);
    }

    #endregion //Handlers
  }
}
