/*
 * Lets the user reorder, add and delete favorites in favoritesListView, whose items source the
 * code treats as an ObservableCollection<ButtonBase> of buttons, each carrying a
 * HardwareSettingFavorite in its Tag. Routed commands drive the list buttons; one CanExecute
 * handler and one Executed handler pick their branch by comparing e.Command with the static
 * instances. Dragging from the two settings lists goes in three steps: mouse down records the
 * source list, the DocumentInfo item and a start point in shared fields; OnPreviewMouseMove starts
 * DoDragDrop once the mouse passes the system drag distance; the drop then writes the file path
 * into a favorite. A single static popup edits each favorite's color.
 */
namespace Zenlelio.Micro.Acquisition.Windows
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;

  using Zenlelio.Micro.Acquisition.ViewModels;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.CoreControls;

  using Color = System.Windows.Media.Color;

  /// <summary>
  /// Window for creating and editing favorite hardware settings
  /// </summary>
  [Zenlelio.Micro.Reflection.Window( "ConfigureFavoritesWindow", false )]
  public partial class ConfigureFavoritesWindow : Window, INotifyPropertyChanged
  {
    #region Members

    /// <summary>
    /// Static, so every window instance and the XAML bindings, which reach them through the public
    /// static properties, share the same command objects that the handlers compare by reference.
    /// </summary>
    private static RoutedCommand favoritesDown = new RoutedCommand( );
    private static RoutedCommand favoritesUp = new RoutedCommand( );

    private static RoutedCommand addNewFavorite = new RoutedCommand( );
    private static RoutedCommand deleteFavorites = new RoutedCommand( );

    private static RoutedCommand deleteHardwareSettingReference = new RoutedCommand( );
    private static RoutedCommand deleteCameraSettingReference = new RoutedCommand( );

    /// <summary>
    /// One popup for all windows, created on the first color click and re-targeted on every click.
    /// </summary>
    private static Zenlelio.Micro.Controls.ColorChooserPopup colorChooserPopup;

    /// <summary>
    /// Set on mouse down relative to this window; null means no drag is armed, and
    /// OnPreviewMouseMove then does nothing.
    /// </summary>
    private System.Windows.Point? dragStartPoint;
    private bool dragging = false;
    /// <summary>
    /// Set together with dragData by the mouse-down handler; the drop handler reads these fields
    /// rather than the DataObject, so only drags started from this window's settings lists have an
    /// effect.
    /// </summary>
    private ListView dragSource = null;
    private Zenlelio.Micro.DocumentInfo dragData = null;

    #endregion Members

    #region Construction

    public ConfigureFavoritesWindow( )
    {
      this.InitializeComponent( );
    }

    #endregion Construction

    #region Events

    /// <summary>
    /// Gets invoked to notify about property changes
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Events

    #region Public Properties

    public static RoutedCommand FavoritesDown
    {
      get { return favoritesDown; }
    }

    public static RoutedCommand FavoritesUp
    {
      get { return favoritesUp; }
    }

    public static RoutedCommand AddNewFavorite
    {
      get { return addNewFavorite; }
    }

    public static RoutedCommand DeleteFavorites
    {
      get { return deleteFavorites; }
    }

    public static RoutedCommand DeleteHardwareSettingReference
    {
      get { return deleteHardwareSettingReference; }
    }

    public static RoutedCommand DeleteCameraSettingReference
    {
      get { return deleteCameraSettingReference; }
    }

    #endregion Public Properties

    #region Protected Methods

    /// <summary>
    /// CanExecute stays false unless a branch sets it. Up, Down and Delete need at least one
    /// selected row, and the reference-clearing X buttons are always enabled.
    /// </summary>
    protected void RoutedCommandCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Command == favoritesDown )
      {
        if( this.favoritesListView.SelectedItems.Count > 0 )
          e.CanExecute = true;
      }
      else if( e.Command == favoritesUp )
      {
        if( this.favoritesListView.SelectedItems.Count > 0 )
          e.CanExecute = true;
      }
      else if( e.Command == addNewFavorite )
      {
        // Caps the list at twenty: with 19 rows Add is enabled, and once the 20th row exists it is
        // disabled.
        if( this.favoritesListView.Items.Count < 20 )
          e.CanExecute = true;
      }
      else if( e.Command == deleteFavorites )
      {
        if( this.favoritesListView.SelectedItems.Count > 0 )
          e.CanExecute = true;
      }
      else if( e.Command == deleteHardwareSettingReference )
      {
        e.CanExecute = true;
      }
      else if( e.Command == deleteCameraSettingReference )
      {
        e.CanExecute = true;
      }
      else
      {
        e.CanExecute = false;
      }
    }

    protected void RoutedCommandExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Command == favoritesDown )
      {
        ObservableCollection<ButtonBase> children = this.favoritesListView.ItemsSource as ObservableCollection<ButtonBase>;
        // Walks from the bottom so a row just moved down is not visited again. A selected row
        // moves only when the row below is unselected, so a selected block keeps its order.
        // Example: A,B,C with A and B selected: B moves below C, giving A,C,B; then A moves below
        // C, giving C,A,B. Rows without a generated container are skipped.
        for( int index = this.favoritesListView.Items.Count - 1; index >= 0; index-- )
        {
          ListViewItem currentItem = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( this.favoritesListView.Items[index] ) as ListViewItem;
          if( currentItem != null && currentItem.IsSelected && index < this.favoritesListView.Items.Count - 1 )
          {
            ListViewItem prevItem = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( this.favoritesListView.Items[index + 1] ) as ListViewItem;
            if( children != null && prevItem != null && prevItem.IsSelected == false )
            {
              children.Move( index, index + 1 );
              this.favoritesListView.ScrollIntoView( children.ElementAt( index + 1 ) );
            }
          }
        }
      }
      else if( e.Command == favoritesUp )
      {
        ObservableCollection<ButtonBase> children = this.favoritesListView.ItemsSource as ObservableCollection<ButtonBase>;
        // Mirrors the Down branch, walking from the top so each selected row moves up at most one
        // place per command.
        for( int index = 0; index < this.favoritesListView.Items.Count; index++ )
        {
          ListViewItem currentItem = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( this.favoritesListView.Items[index] ) as ListViewItem;
          if( currentItem != null && currentItem.IsSelected && index > 0 )
          {
            ListViewItem prevItem = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( this.favoritesListView.Items[index - 1] ) as ListViewItem;
            if( children != null && prevItem != null && prevItem.IsSelected == false )
            {
              children.Move( index, index - 1 );
              this.favoritesListView.ScrollIntoView( children.ElementAt( index - 1 ) );
            }
          }
        }
      }
      else if( e.Command == addNewFavorite )
      {
        // The new button gets the default "Empty" name, empty references and a transparent color.
        // The loop below then treats the last row as the new favorite, selecting it alone and
        // scrolling to it.
        HardwareSettingFavoritesManager.Instance.CreateAddFavoritesButton( Localizer.Instance.GetGroupedString( "SettingFavoritesWindow", "EmptyButtonDefaultName", "Empty" ), string.Empty, string.Empty, Colors.Transparent, false );
        for( int index = 0; index < this.favoritesListView.Items.Count; index++ )
        {
          ListViewItem resultItem = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( this.favoritesListView.Items[index] ) as ListViewItem;
          if( resultItem != null )
          {
            if( index != this.favoritesListView.Items.Count - 1 )
            {
              resultItem.IsSelected = false;
            }
            else
            {
              resultItem.IsSelected = true;
            }
          }
        }

        this.favoritesListView.ScrollIntoView( this.favoritesListView.Items[this.favoritesListView.Items.Count - 1] );
      }
      else if( e.Command == deleteFavorites )
      {
        ObservableCollection<ButtonBase> children = this.favoritesListView.ItemsSource as ObservableCollection<ButtonBase>;
        int indexAfterDelete = 0;
        // Walks backward so RemoveAt does not shift rows that have not yet been checked. The first
        // removal is the highest selected index, which afterwards points at the row that followed
        // it.
        for( int index = children.Count - 1; index >= 0; index-- )
        {
          if( this.favoritesListView.SelectedItems.Contains( children[index] ) )
          {
            children.RemoveAt( index );
            if( index > indexAfterDelete )
            {
              indexAfterDelete = index;
            }
          }
        }

        // Clamps to the last row. Example: five rows with indexes 1 and 3 deleted leaves three
        // rows, so 3 becomes 2 and the last row is selected. Deleting every row gives -1, and
        // nothing is selected.
        indexAfterDelete = indexAfterDelete < children.Count ? indexAfterDelete : children.Count - 1;
        if( indexAfterDelete >= 0 && indexAfterDelete < children.Count )
        {
          ListViewItem lastItemSelected = this.favoritesListView.ItemContainerGenerator.ContainerFromItem( children[indexAfterDelete] ) as ListViewItem;
          if( lastItemSelected != null )
          {
            lastItemSelected.IsSelected = true;
          }
        }
      }
      else if( e.Command == deleteHardwareSettingReference )
      {
        // OriginalSource is the X button in a cell template whose DockPanel sets its DataContext
        // to the row button's Tag, so the favorite comes from there. Clearing the reference to an
        // empty string empties the bound text block.
        Button button = e.OriginalSource as Button;
        if( button != null )
        {
          HardwareSettingFavorite favorite = button.DataContext as HardwareSettingFavorite;
          if( favorite != null )
          {
            favorite.HardwareSettingReference = string.Empty;
          }
        }
      }
      else if( e.Command == deleteCameraSettingReference )
      {
        Button button = e.OriginalSource as Button;
        if( button != null )
        {
          HardwareSettingFavorite favorite = button.DataContext as HardwareSettingFavorite;
          if( favorite != null )
          {
            favorite.CameraSettingReference = string.Empty;
          }
        }
      }
      else
      {
        // Commands not bound in this window are passed on to ApplicationCommandManager.
        ApplicationCommandManager.InvokeRoutedCommand( sender, e );
      }
    }

    /// <summary>
    /// Starts a drag only when a mouse-down on a settings item has armed one, the left button is
    /// still down and no drag is running. Either axis passing the system minimum drag distance is
    /// enough.
    /// </summary>
    protected override void OnPreviewMouseMove( MouseEventArgs e )
    {
      base.OnPreviewMouseMove( e );

      // Mouse button not pressed?
      if( e.LeftButton != MouseButtonState.Pressed || this.dragging || this.dragData == null || this.dragStartPoint.HasValue == false || this.dragSource == null )
        return;

      System.Windows.Vector diff = this.dragStartPoint.Value - e.GetPosition( null );
      if( Math.Abs( diff.X ) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs( diff.Y ) > SystemParameters.MinimumVerticalDragDistance )
      {
        this.dragging = true;
        var dataObject = new DataObject( );
        dataObject.SetData( this.dragData );
        // DoDragDrop does not return until the drop or cancel. The dragging flag blocks a second
        // start while it runs, and the reset afterwards clears the state whatever the outcome.
        DragDrop.DoDragDrop( this.dragSource, dataObject, DragDropEffects.Move );

        this.ResetAllDragInformation( );
      }
    }

    #endregion Protected Methods

    #region Event Handler Methods

    /// <summary>
    /// Arms a drag only when the press lands inside a ListViewItem of one of the two settings
    /// lists; a press on blank space or elsewhere clears any earlier drag state.
    /// </summary>
    private void OnSettingsList_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      var originalSource = ( e.OriginalSource as Visual );
      if( originalSource == null )
        return;

      var listViewItem = ExtendedVisualTreeHelper.FindVisualParent( originalSource, typeof( ListViewItem ), false ) as ListViewItem;
      if( listViewItem == null )
      {
        this.ResetAllDragInformation( );
        return;
      }

      ListView parentListView = ExtendedVisualTreeHelper.FindVisualParent( listViewItem, typeof( ListView ), false ) as ListView;
      if( parentListView == this.globalHardwareSettingsListView )
      {
        this.dragSource = this.globalHardwareSettingsListView;
        this.dragData = ( Zenlelio.Micro.DocumentInfo )this.globalHardwareSettingsListView.ItemContainerGenerator.ItemFromContainer( listViewItem );
      }
      else if( parentListView == this.globalCameraSettingsListView )
      {
        this.dragSource = this.globalCameraSettingsListView;
        this.dragData = ( Zenlelio.Micro.DocumentInfo )this.globalCameraSettingsListView.ItemContainerGenerator.ItemFromContainer( listViewItem );
      }
      else
      {
        this.ResetAllDragInformation( );
        return;
      }

      this.dragging = false;
      // Stored relative to the window; OnPreviewMouseMove measures the drag distance from this
      // point.
      this.dragStartPoint = e.GetPosition( this );
    }

    /// <summary>
    /// Releasing the button before the drag distance is reached disarms the drag, so a plain click
    /// only selects.
    /// </summary>
    private void OnSettingsList_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
    {
      this.ResetAllDragInformation( );
    }

    private void ResetAllDragInformation( )
    {
      this.dragSource = null;
      this.dragData = null;
      this.dragStartPoint = null;
      this.dragging = false;
    }

    /// <summary>
    /// The favorites list always shows the Move effect and marks the event handled, so the cursor
    /// signals a valid drop anywhere over it.
    /// </summary>
    private void OnFavoritesListDragEnter( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.Move;
      e.Handled = true;
    }

    private void OnFavoritesListDragOver( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.Move;
      e.Handled = true;
    }

    private void OnFavoritesListDragLeave( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    /// <summary>
    /// Drops with no armed drag data are ignored. The element under the drop point decides the
    /// target: inside a row, that row's favorite is updated; otherwise an ItemsPresenter found
    /// below the hit element marks empty list space, and a new "Empty" button is created and
    /// appended to take the reference while the list holds fewer than twenty.
    /// </summary>
    private void OnFavoritesListDrop( object sender, DragEventArgs e )
    {
      if( this.dragData == null )
      {
        e.Handled = true;
        return;
      }

      DependencyObject result = this.InputHitTest( e.GetPosition( this ) ) as DependencyObject;
      if( result == null )
      {
        e.Handled = true;
        return;
      }

      ListViewItem resultItem = ExtendedVisualTreeHelper.FindVisualParent( result, typeof( ListViewItem ), false ) as ListViewItem;
      bool resultItemIsNull = false;
      if( resultItem == null )
      {
        // Searches down from the hit element; if no ItemsPresenter is there, the drop landed
        // outside the list's item area and is ignored.
        ItemsPresenter presenter = ExtendedVisualTreeHelper.FindVisualChild( result, typeof( ItemsPresenter ) ) as ItemsPresenter;
        if( presenter == null )
        {
          e.Handled = true;
          return;
        }

        resultItemIsNull = true;
      }

      Button item = null;
      if( resultItem != null )
      {
        item = this.favoritesListView.ItemContainerGenerator.ItemFromContainer( resultItem ) as Button;
      }
      else if( resultItemIsNull == true && this.favoritesListView.Items.Count < 20 )
      {
        item = HardwareSettingFavoritesManager.CreateSingleButton( Localizer.Instance.GetGroupedString( "SettingFavoritesWindow", "EmptyButtonDefaultName", "Empty" ), string.Empty, string.Empty, Colors.Transparent, false );
        var children = this.favoritesListView.ItemsSource as ObservableCollection<ButtonBase>;
        children.Add( item );
      }

      if( item == null )
      {
        e.Handled = true;
        return;
      }

      // The dragged file's full path goes to the hardware or camera reference depending on which
      // settings list the drag started from.
      HardwareSettingFavorite favorite = item.Tag as HardwareSettingFavorite;
      if( favorite == null )
      {
        e.Handled = true;
        return;
      }

      if( this.dragSource == this.globalHardwareSettingsListView )
      {
        favorite.HardwareSettingReference = this.dragData.FileInfo.FullName;
      }
      else if( this.dragSource == this.globalCameraSettingsListView )
      {
        favorite.CameraSettingReference = this.dragData.FileInfo.FullName;
      }

      e.Handled = true;
    }

    /// <summary>
    /// Settings lists refuse drops with no effect, so dragging back onto them shows the no-drop
    /// cursor.
    /// </summary>
    private void OnSettingsListDragEnter( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    private void OnSettingsListDragOver( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    private void OnSettingsListDragLeave( object sender, DragEventArgs e )
    {
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    /// <summary>
    /// Handles the PropertyChanged events of all properties.
    /// Raises change events for dependent properties.
    /// </summary>
    /// <param name="name">The property name.</param>
    private void OnPropertyChanged( string name )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, new PropertyChangedEventArgs( name ) );
      }
    }

    #region GUI Event Handler Methods

    private void ColorButton_Click( object sender, RoutedEventArgs e )
    {
      // The sender is the color button in the cell template, whose DataContext is the row button's
      // Tag, the favorite.
      Button button = sender as Button;
      if( button == null )
        return;

      var favorite = button.DataContext as HardwareSettingFavorite;
      if( favorite == null )
        return;

      // HasNoneOption lets the user pick no color as well as a real one.
      if( colorChooserPopup == null )
      {
        colorChooserPopup = new Zenlelio.Micro.Controls.ColorChooserPopup( );
        colorChooserPopup.HasNoneOption = true;
        colorChooserPopup.Placement = PlacementMode.Right;
        colorChooserPopup.Uid = "HardwareSettingFavorite_ColorChooser_PopupUid";
      }

      colorChooserPopup.PlacementTarget = button;
      // A new binding to the clicked favorite's Color replaces the binding for the previous
      // favorite, so the shared popup always edits the favorite clicked last.
      Binding colorValueBinding = new Binding( );
      colorValueBinding.Source = favorite;
      colorValueBinding.Path = new PropertyPath( "Color" );
      colorChooserPopup.SetBinding( Zenlelio.Micro.Controls.ColorChooserPopup.ColorProperty, colorValueBinding );
      colorChooserPopup.IsOpen = true;
    }

    private void CloseButton_Click( object sender, RoutedEventArgs e )
    {
      this.Close( );
    }

    #endregion GUI Event Handler Methods

    #endregion Event Handler Methods
  }
}
