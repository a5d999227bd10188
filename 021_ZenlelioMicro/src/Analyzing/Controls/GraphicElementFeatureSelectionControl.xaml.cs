/*
 * Code-behind for a two-list feature picker. The constructor binds the control's own properties to
 * same-named DataContext properties, so list selections, the search text and the count flow
 * between view and source, while adding, removing, reordering and display changes are left to
 * named routed commands from ApplicationCommandManager. A left press records the drag source list,
 * the target list and the selected items; a later move past the system drag distance runs a
 * blocking DoDragDrop, and OnDrop turns the drop into an add or delete command. Selection written
 * to SelectedFeaturesSelection is re-applied to the list's containers under a guard flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Media;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for GraphicElementFeatureSelectionControl.xaml
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  public sealed partial class GraphicElementFeatureSelectionControl : ExtendedUserControl
  {
    /// <summary>
    /// Position of the last left press in this control's coordinates; null when no drag is pending,
    /// and cleared after a drag, a drop or a button release.
    /// </summary>
    private Point? dragStartPoint;
    /// <summary>
    /// True while DoDragDrop runs, so mouse moves during that blocking call cannot start a second
    /// drag.
    /// </summary>
    private bool dragging = false;
    /// <summary>
    /// The list the drag started from and the opposite list it may be dropped on, both fixed at
    /// mouse down; OnDrop uses dragSource to choose between adding and removing and measures the
    /// drop point against dragTarget.
    /// </summary>
    private ListView dragSource = null;
    private ListView dragTarget = null;
    /// <summary>
    /// The items carried by the drag; it is the source list's SelectedItems collection itself, so
    /// it follows later selection changes in that list.
    /// </summary>
    private object dragData = null;
    /// <summary>
    /// The adorner that shows the dragged names under the pointer; it is null whenever
    /// InitializeAdornerLayer created none, and the drag handlers then skip showing or moving it.
    /// </summary>
    private DragAdorner dragAdorner = null;
    /// <summary>
    /// Custom data format whose name is used both to store the dragged items and to test for them,
    /// so data dragged in without it is refused.
    /// </summary>
    private DataFormat format = DataFormats.GetDataFormat( "FeatureSelectionFormat" ) ;
    /// <summary>
    /// Every adorner added for the current drag, kept so all of them can be removed from the layer
    /// once DoDragDrop returns.
    /// </summary>
    private List<Adorner> dragAdorners = new List<Adorner>();
    /// <summary>
    /// Set while ResetSelectedFeatureList changes IsSelected on containers, so the SelectionChanged
    /// events this causes are ignored instead of writing the selection back.
    /// </summary>
    private bool isFeatureSelectionChanging ;

    #region Dependency properties
    /// <summary>
    /// Receives the valid list's selection; the constructor binds it one way to the source, so
    /// assigning it only informs the DataContext.
    /// </summary>
    public static readonly DependencyProperty ValidFeaturesSelectionProperty = DependencyProperty.Register( "ValidFeaturesSelection", typeof( IList ), typeof( GraphicElementFeatureSelectionControl ), new UIPropertyMetadata( null ) );

    /// <summary>
    /// The selected list's selection, bound two way; a new value from either side reselects the
    /// list's containers through SelectedFeatursSelection_Changed.
    /// </summary>
    public static readonly DependencyProperty SelectedFeaturesSelectionProperty = DependencyProperty.Register( "SelectedFeaturesSelection", typeof( IList ), typeof( GraphicElementFeatureSelectionControl ), new UIPropertyMetadata( null, SelectedFeatursSelection_Changed ) );

    public static readonly DependencyProperty FeatureSearchTextProperty = DependencyProperty.Register( "FeatureSearchText", typeof( String ), typeof( GraphicElementFeatureSelectionControl ), new UIPropertyMetadata( null ) );

    /// <summary>
    /// Bound two way to the source's count; any change re-fits the two columns of the selected
    /// list.
    /// </summary>
    public static readonly DependencyProperty SelectedFeaturesCountProperty = DependencyProperty.Register( "SelectedFeaturesCount", typeof( int ), typeof( GraphicElementFeatureSelectionControl ), new UIPropertyMetadata( 0, SelectedFeaturesCount_Changed ) );

    public static readonly DependencyProperty IsFeatureRenameEnabledProperty = DependencyProperty.Register( "IsFeatureRenameEnabled", typeof( bool ), typeof( GraphicElementFeatureSelectionControl ), new UIPropertyMetadata( false ) );

    public IList ValidFeaturesSelection
    {
      get { return ( IList )GetValue( ValidFeaturesSelectionProperty ); }
      set { SetValue( ValidFeaturesSelectionProperty, value ); }
    }

    public IList SelectedFeaturesSelection
    {
      get { return ( IList )GetValue( SelectedFeaturesSelectionProperty ); }
      set { SetValue( SelectedFeaturesSelectionProperty, value ); }
    }

    public string FeatureSearchText
    {
      get { return ( string )GetValue( FeatureSearchTextProperty ); }
      set { SetValue( FeatureSearchTextProperty, value ); }
    }

    public int SelectedFeaturesCount
    {
      get { return ( int )GetValue( SelectedFeaturesCountProperty ); }
      set { SetValue( SelectedFeaturesCountProperty, value ); }
    }

    public bool IsFeatureRenameEnabled
    {
      get { return ( bool )GetValue( IsFeatureRenameEnabledProperty ); }
      set { SetValue( IsFeatureRenameEnabledProperty, value ); }
    }
    #endregion // Dependency properties

    public SelectedFeatures SelectedFeatures { get; set ; }

    public GraphicElementFeatureSelectionControl()
    {
      this.InitializeComponent() ;

      // OnUnloaded removes the ItemsSource value-changed handler that is registered next.
      this.Unloaded += OnUnloaded;
      this.Loaded += OnLoaded;

      // when we assign ItemsSource to to ValidFeaturesList automatically adjust the
      // ValidFeatureNameColumn width
      System.ComponentModel.TypeDescriptor.GetProperties( this.validFeaturesList )["ItemsSource"].AddValueChanged( this.validFeaturesList, new EventHandler( this.OnValidFeaturesListItemsSourceChanged ) );

      // bind the properties
      Binding aBinding = new Binding();
      // Each binding has no Source, so it resolves the same-named property on this control's
      // DataContext; the mode decides which side may write.
      aBinding.Path = new PropertyPath( "ValidFeaturesSelection" );
      aBinding.Mode = BindingMode.OneWayToSource;
      BindingOperations.SetBinding( this, GraphicElementFeatureSelectionControl.ValidFeaturesSelectionProperty, aBinding );

      aBinding = new Binding();
      aBinding.Path = new PropertyPath( "SelectedFeaturesSelection" );
      aBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding( this, GraphicElementFeatureSelectionControl.SelectedFeaturesSelectionProperty, aBinding );

      aBinding = new Binding();
      aBinding.Path = new PropertyPath( "SelectedFeaturesCount" );
      aBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding( this, GraphicElementFeatureSelectionControl.SelectedFeaturesCountProperty, aBinding );

      aBinding = new Binding();
      aBinding.Path = new PropertyPath( "FeatureSearchText" );
      aBinding.Mode = BindingMode.OneWayToSource;
      BindingOperations.SetBinding( this, GraphicElementFeatureSelectionControl.FeatureSearchTextProperty, aBinding );

      aBinding = new Binding();
      aBinding.Path = new PropertyPath( "IsFeatureRenameEnabled" );
      aBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding( this, GraphicElementFeatureSelectionControl.IsFeatureRenameEnabledProperty, aBinding );
    }

    /// <summary>
    /// Top margin for a hint placed over the selected list: 40 percent of the list's height, or 200
    /// when the height is not yet known; a 300-pixel list gives a top of 120, while a zero or NaN
    /// height gives 200.
    /// </summary>
    public Thickness FeatureSelectionHintMargin
    {
      get
      {
        var actualHeight = this.selectedFeaturesList.ActualHeight;
        var paddingTop = double.IsNaN(actualHeight) || actualHeight == 0 ? 200 : 0.4*actualHeight;
        return new Thickness(5, paddingTop, 5, 0);
      }
    }

    #region Overriden Properties and Methods
    /// <summary>
    /// Handles every left press in a fixed order: a press on the add button or a double press on
    /// the valid list adds features and stops there; otherwise a press on an item of one of the two
    /// feature lists prepares a drag from that list to the other, and every press that reaches the
    /// end records the start point.
    /// </summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
    protected override void OnPreviewMouseLeftButtonDown( MouseButtonEventArgs e )
    {
      // wait a little until the selection has been changed before handling the DnD of it 
      Thread.Sleep(300);

      base.OnPreviewMouseLeftButtonDown( e );

      if ( HandleMouseLeftButtonDownOnAddButton( e ) )
      {
        return;
      }

      if ( HandleMouseLeftButtonDownOnValidFeaturesList( e ) )
      {
        return;
      }

      Visual originalSource = e.OriginalSource as Visual;
      if ( originalSource == null )
      {
        return;
      }

      // Presses on headers, the search box or empty list space find no ListViewItem and so prepare
      // no drag.
      ListViewItem listViewItem = ( ExtendedVisualTreeHelper.FindVisualParent( originalSource, typeof( ListViewItem ), false ) as ListViewItem );
      if ( listViewItem == null )
      {
        return;
      }

      ListView listViewControl = ( ExtendedVisualTreeHelper.FindVisualParent( originalSource, typeof( ListView ), false ) as ListView );
      if ( listViewControl == this.validFeaturesList )
      {
        this.dragSource = this.validFeaturesList;
        this.dragTarget = this.selectedFeaturesList;
        this.dragData = this.GetSelectedItemsFromValidFeatureList();
      }
      else if ( listViewControl == this.selectedFeaturesList )
      {
        this.dragSource = this.selectedFeaturesList;
        this.dragTarget = this.validFeaturesList;
        this.dragData = this.GetSelectedItemsFromSelectedFeatureList();
      }
      else
      {
        this.dragSource = null;
        this.dragTarget = null;
        this.dragData = null;
      }

      // Stored in this control's coordinates, the same frame OnPreviewMouseMove measures the drag
      // distance in.
      this.dragStartPoint = e.GetPosition( this );
    }

    /// <summary>
    /// Starts the drag once the pointer, with the left button still down, has moved more than the
    /// system's minimum drag distance on either axis; with a minimum of 4 pixels, a move of 3 right
    /// and 5 down starts it because of the vertical delta.
    /// </summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
    protected override void OnPreviewMouseMove( MouseEventArgs e )
    {
      base.OnPreviewMouseMove( e );

      if ( this.dragData != null && e.LeftButton == MouseButtonState.Pressed && !this.dragging && this.dragStartPoint.HasValue )
      {
        // if the mouse is already moving enough to cause the drag operation
        Point position = e.GetPosition( this );

        double deltaX = Math.Abs( position.X - this.dragStartPoint.Value.X );
        double deltaY = Math.Abs( position.Y - this.dragStartPoint.Value.Y );

        if ( deltaX > SystemParameters.MinimumHorizontalDragDistance || deltaY > SystemParameters.MinimumVerticalDragDistance )
        {
          // The hit test uses the press point, not the current one, so the adorner is attached to
          // the list where the press happened even if the pointer has since left it.
          DependencyObject mouseOverObject = this.InputHitTest( this.dragStartPoint.Value ) as DependencyObject;

          if ( mouseOverObject == null )
          {
            return;
          }

          ListView dragControl = ( ExtendedVisualTreeHelper.FindVisualParent( mouseOverObject, typeof( ListView ), false ) as ListView );
          if ( dragControl == null )
          {
            return;
          }

          this.dragging = true;
          // when we start the drag operation ... initialize the adorner layer and create the DragAdorner
          AdornerLayer adornerLayer = this.InitializeAdornerLayer( dragControl );

          DataObject dataObject = new DataObject();
          dataObject.SetData( this.format.Name, this.dragData );

          // Initialize the drag & drop operation
          DragDrop.DoDragDrop( this.dragSource, dataObject, DragDropEffects.Move );

          // DoDragDrop returns only after the drop or cancel, so this reset runs once the whole
          // operation is over.
          this.dragging = false;
          this.dragStartPoint = null;

          // when we finish the drag operation ... remove the DragAdorner
          // and uninitialize the AdornerLayer
          if ( adornerLayer != null )
          {
            this.dragAdorner = null;

            foreach ( Adorner adorner in this.dragAdorners )
            {
              adornerLayer.Remove( adorner );
            }

            this.dragAdorners.Clear();
          }
        }
      }
    }

    /// <summary>
    /// A release clears the pending start point, so a later move cannot start a drag from a stale
    /// press.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      base.OnPreviewMouseLeftButtonUp( e );
      this.dragging = false;
      this.dragStartPoint = null;
    }
    #endregion Overriden Properties and Methods

    #region Event handlers
    /// <summary>
    /// Dependency property callbacks are static, so this forwards to the instance that changed.
    /// </summary>
    private static void SelectedFeatursSelection_Changed( DependencyObject o, DependencyPropertyChangedEventArgs e )
    {
      GraphicElementFeatureSelectionControl control = o as GraphicElementFeatureSelectionControl;
      if ( control != null )
      {
        control.OnSelectedFeatursSelectionChanged();
      }
    }

    private static void SelectedFeaturesCount_Changed( DependencyObject o, DependencyPropertyChangedEventArgs e )
    {
      GraphicElementFeatureSelectionControl control = o as GraphicElementFeatureSelectionControl;
      if ( control != null )
      {
        control.OnSelectedFeatursCountChanged();
      }
    }

    /// <summary>
    /// Forces an auto-sized column to measure again: the layout only reacts when Width changes, so
    /// an already auto (NaN) width is first pinned to its actual width, then set back to NaN. A
    /// fixed width of 120 skips the first step and simply becomes auto.
    /// </summary>
    private static void ResizeGridViewColumn( GridViewColumn column )
    {
      if ( Double.IsNaN( column.Width ) )
      {
        column.Width = column.ActualWidth;
      }

      column.Width = Double.NaN;
    }

    private void OnSelectedFeatursSelectionChanged()
    {
      this.ResetSelectedFeatureList( this.SelectedFeaturesSelection );
    }

    private void OnSelectedFeatursCountChanged()
    {
      ResizeGridViewColumn( this.selectedFeatureNameColumn );
      ResizeGridViewColumn( this.selectedFeatureDisplayColumn );
    }

    /// <summary>
    /// Double-click handler from the markup; adds whatever is selected in the valid list.
    /// </summary>
    private void OnValidFeaturesListMouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      AddValidFeaturesToSelectedList( this.validFeaturesList.SelectedItems );
    }

    /// <summary>
    /// Hit-tests the press against the add button's own visual tree; a non-null result means the
    /// pointer is over the button, and the press is marked handled so no drag is prepared from it.
    /// </summary>
    private bool HandleMouseLeftButtonDownOnAddButton( MouseButtonEventArgs e )
    {
      Point position = e.GetPosition( this.addButton );
      HitTestResult result = VisualTreeHelper.HitTest( this.addButton, position );

      if ( result != null )
      {
        AddValidFeaturesToSelectedList( this.validFeaturesList.SelectedItems );
        e.Handled = true;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Only presses with a click count of two or more count, so a single press falls through to
    /// drag preparation; the hit test confirms the press lies on the valid list.
    /// </summary>
    private bool HandleMouseLeftButtonDownOnValidFeaturesList( MouseButtonEventArgs e )
    {
      if ( e.ClickCount < 2 )
      {
        return false;
      }

      Point position = e.GetPosition( this.validFeaturesList );
      HitTestResult result = VisualTreeHelper.HitTest( this.validFeaturesList, position );

      if ( result != null )
      {
        this.AddValidFeaturesToSelectedList( this.validFeaturesList.SelectedItems );
        e.Handled = true;
        return true;
      }

      return false;
    }

    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters" )]
    private void OnSearchFeatureNameTextChanged( object sender, TextChangedEventArgs e )
    {
      // Copies the text to FeatureSearchText, whose one-way-to-source binding hands it to the
      // DataContext on every keystroke.
      this.FeatureSearchText = this.searchFeatureName.Text;
    }

    /// <summary>
    /// Clicking the header text of the display column runs the DisplaySelectedFeatures command with
    /// no parameter or target.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
    private void OnDisplayHeaderMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      var commandExtended = ApplicationCommandManager.Instance.OpenRoutedCommand( "DisplaySelectedFeatures" );
      if ( commandExtended != null )
      {
        commandExtended.Execute( null, null );
      }
    }

    /// <summary>
    /// Choosing another element changes the feature lists' content, so all three columns are
    /// re-fitted.
    /// </summary>
    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters" )]
    private void OnAvailableElementsListViewSelectionChanged( object sender, SelectionChangedEventArgs args )
    {
      ResizeGridViewColumn( this.validFeatureNameColumn );
      ResizeGridViewColumn( this.selectedFeatureNameColumn );
      ResizeGridViewColumn( this.selectedFeatureDisplayColumn );
    }

    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters" )]
    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      // A new EventHandler is passed here; delegates compare equal by target and method, so this
      // removes the handler added in the constructor and the descriptor stops holding this
      // control.
      TypeDescriptor.GetProperties( this.validFeaturesList )["ItemsSource"].RemoveValueChanged( this.validFeaturesList, new EventHandler( this.OnValidFeaturesListItemsSourceChanged ) );
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      PropertyDescriptor descriptor = TypeDescriptor.GetProperties( this.validFeaturesList )["ItemsSource"];
      descriptor.RemoveValueChanged( this.validFeaturesList, new EventHandler( this.OnValidFeaturesListItemsSourceChanged ) );
      descriptor.AddValueChanged( this.validFeaturesList, new EventHandler( this.OnValidFeaturesListItemsSourceChanged ) );
    }

    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters" )]
    private void OnValidFeaturesListItemsSourceChanged( object sender, EventArgs e )
    {
      ResizeGridViewColumn( this.validFeatureNameColumn );
    }

    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters" )]
    private void OnValidFeaturesListSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      // Pushes the selection to the DataContext each time; when the valid list is the current drag
      // source, the carried items follow the new selection as well.
      this.ValidFeaturesSelection = this.GetSelectedItemsFromValidFeatureList();

      if ( this.dragSource == this.validFeaturesList )
      {
        this.dragData = this.ValidFeaturesSelection;
      }
    }

    /// <summary>
    /// Keeps SelectedFeaturesSelection equal to the list's selection. Both are compared both ways
    /// at equal size, and a new list is assigned only when they differ, so a selection already
    /// applied from the bound property does not start another round.
    /// </summary>
    private void OnSelectedFeaturesListSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      // if the featurSelection is changed implicitely ( e.g. ContainerFromItem().IsSelected = true ) we have to avoid 
      // a stack overflow. This happend if the SelectedFeature hierarchy was changed by the user and the selections have to be redone
      if (this.isFeatureSelectionChanging )
      {
        return;
      }

      bool hasSameElements = false ;

      if ( this.SelectedFeaturesSelection != null && this.selectedFeaturesList.SelectedItems != null &&
           this.SelectedFeaturesSelection.Count == this.selectedFeaturesList.SelectedItems.Count )
      {
        hasSameElements = true ;
        foreach ( object obj in this.selectedFeaturesList.SelectedItems )
        {
          if ( !this.SelectedFeaturesSelection.Contains( obj ) )
          {
            hasSameElements = false ;
            break ;
          }
        }
        foreach ( object obj in this.SelectedFeaturesSelection )
        {
          if ( !this.selectedFeaturesList.SelectedItems.Contains( obj ) )
          {
            hasSameElements = false ;
            break ;
          }
        }
      }
      if ( !hasSameElements )
      {
        // iterate over the selectedFeaturesList because we want to maintain the sort order of them
        List<object> selectedItems = new List<object>() ;
        // Builds the list in display order rather than click order: with items A, B, C and C
        // clicked before A, SelectedItems holds C, A but the new value is A, C.
        foreach ( object item in this.selectedFeaturesList.Items )
        {
          if ( this.selectedFeaturesList.SelectedItems.Contains( item ) )
          {
            selectedItems.Add( item );
          }
        }
        // A new list always raises the property callback, which calls ResetSelectedFeatureList;
        // its flag makes the SelectionChanged events it causes return at once.
        this.SelectedFeaturesSelection = selectedItems;
      }

      if ( this.dragSource == this.selectedFeaturesList )
      {
        this.dragData = this.selectedFeaturesList.SelectedItems;
      }
    }

    /// <summary>
    /// Up and Down are marked handled after running the move commands, so the list does not also
    /// move its own selection; every other key goes to this control's OnPreviewKeyDown.
    /// </summary>
    private void OnSelectedFeaturesListPreviewKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case (Key.Up):
          // move the selected features upward
          var moveCommand1 = ApplicationCommandManager.Instance.OpenRoutedCommand("MoveUpSelectedFeatures");
          if (moveCommand1 != null)
          {
            moveCommand1.Execute(null, null);
          }
          e.Handled = true;
          break;
        case (Key.Down):
          // move the selected features downward
          var moveCommand2 = ApplicationCommandManager.Instance.OpenRoutedCommand("MoveDownSelectedFeatures");
          if (moveCommand2 != null)
          {
            moveCommand2.Execute(null, null);
          }
          e.Handled = true;
          break;
        default:
          this.OnPreviewKeyDown(e);
          break;
      }
    }
    #endregion Event handlers

    /// <summary>
    /// The list is only tested for null; the AddSelectedFeatures command runs without arguments, so
    /// what it adds rests on its own state, such as the selection pushed through
    /// ValidFeaturesSelection.
    /// </summary>
    private void AddValidFeaturesToSelectedList( IList validFeatures )
    {
      if ( validFeatures != null )
      {
        var commandExtended = ApplicationCommandManager.Instance.OpenRoutedCommand( "AddSelectedFeatures" );
        if ( commandExtended != null )
        {
          commandExtended.Execute( null, null );
        }

        // scroll the last added element into view, because it will disappear from the validFeatures list
        this.validFeaturesList.ScrollIntoView( this.validFeaturesList.SelectedItem );
      }
    }

    /// <summary>
    /// Same pattern as adding: a non-null list runs DeleteSelectedFeatures with no arguments.
    /// </summary>
    private void RemoveSelectedFeaturesFromList( IList selectedFeatureInfos )
    {
      if ( selectedFeatureInfos != null )
      {
        var commandExtended = ApplicationCommandManager.Instance.OpenRoutedCommand( "DeleteSelectedFeatures" );
        if ( commandExtended != null )
        {
          commandExtended.Execute( null, null );
        }
      }
    }

    /// <summary>
    /// Same re-measure step as ResizeGridViewColumn, applied to any framework element; null is
    /// ignored.
    /// </summary>
    private void ResizeFrameworkElement( FrameworkElement fe )
    {
      if ( fe == null )
      {
        return;
      }

      if ( Double.IsNaN( fe.Width ) )
      {
        fe.Width = fe.ActualWidth;
      }

      fe.Width = Double.NaN;
    }

    /// <summary>
    /// Both overloads without arguments return the list's SelectedItems collection itself, which
    /// dragData and ValidFeaturesSelection then hold.
    /// </summary>
    private IList GetSelectedItemsFromValidFeatureList()
    {
      return this.validFeaturesList.SelectedItems;
    }

    private IList GetSelectedItemsFromSelectedFeatureList()
    {
      return this.selectedFeaturesList.SelectedItems;
    }

    /// <summary>
    /// Appends to the caller's list the position in Items of each selected entry, in selection
    /// order, and returns the selection; each entry is cast to MeasurementFeatureInfo, so another
    /// item type throws InvalidCastException.
    /// </summary>
    private IList GetSelectedItemsFromSelectedFeatureList( IList<int> selectedItemsIndexes )
    {
      foreach ( MeasurementFeatureInfo item in this.selectedFeaturesList.SelectedItems )
      {
        selectedItemsIndexes.Add( this.selectedFeaturesList.Items.IndexOf( item ) );
      }
      return this.selectedFeaturesList.SelectedItems;
    }

    /// <summary>
    /// Clears IsSelected on every item that currently has a generated container; items without one,
    /// such as virtualized rows, are left untouched.
    /// </summary>
    private void InvalidateListViewItemContainer( ListView listView )
    {
      if ( listView != null )
      {
        foreach ( object item in listView.Items )
        {
          ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem( item ) as ListViewItem;
          if ( listViewItem != null )
          {
            listViewItem.IsSelected = false;
          }
        }
      }
    }

    /// <summary>
    /// Makes the selected list's selection match selectedItems: deselects every generated
    /// container, then selects those of the given items; items without a container are skipped, and
    /// a null argument changes nothing.
    /// </summary>
    private void ResetSelectedFeatureList( IList selectedItems )
    {
      if ( selectedItems != null )
      {
        this.isFeatureSelectionChanging = true;

        foreach ( object item in this.selectedFeaturesList.Items )
        {
          ListViewItem listViewItem = this.selectedFeaturesList.ItemContainerGenerator.ContainerFromItem( item ) as ListViewItem;
          if ( listViewItem != null )
          {
            listViewItem.IsSelected = false;
          }
        }

        foreach ( object obj in selectedItems )
        {
          var listViewItem = this.selectedFeaturesList.ItemContainerGenerator.ContainerFromItem( obj ) as ListViewItem;
          if ( listViewItem != null )
          {
            listViewItem.IsSelected = true;
          }
        }

        this.isFeatureSelectionChanging = false;
      }
    }
    #region DnD Methods
    /// <summary>
    /// Enter and leave reuse OnDragOver to set the effect and move the adorner, then show the
    /// adorner on enter and hide it on leave.
    /// </summary>
    private void OnDragEnter( object sender, DragEventArgs e )
    {
      this.OnDragOver( sender, e );

      if ( this.dragAdorner != null )
      {
        this.dragAdorner.Visibility = Visibility.Visible;
      }

      e.Handled = true;
    }

    private void OnDragLeave( object sender, DragEventArgs e )
    {
      this.OnDragOver( sender, e );

      if ( this.dragAdorner != null )
      {
        this.dragAdorner.Visibility = Visibility.Hidden;
      }

      e.Handled = true;
    }

    /// <summary>
    /// Only data carrying the private format may be moved; anything else shows the no-drop effect.
    /// </summary>
    private void OnDragOver( object sender, DragEventArgs e )
    {
      if ( e.Data.GetDataPresent( this.format.Name ) )
      {
        e.Effects = DragDropEffects.Move;
      }
      else
      {
        e.Effects = DragDropEffects.None;
      }

      this.UpdateDragAdornerLocation( e.GetPosition( this ) );

      e.Handled = true;
    }

    /// <summary>
    /// Both lists share this handler. The drop counts only inside dragTarget's bounds, so dropping
    /// back on the source list does nothing: releasing a drag from the valid list over that list
    /// gives a negative X relative to the selected list to its right, and the method returns.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    private void OnDrop( object sender, DragEventArgs e )
    {
      if ( ( e.AllowedEffects & DragDropEffects.Move ) != DragDropEffects.Move )
      {
        return;
      }

      this.dragging = false;
      this.dragStartPoint = null;
      // The drag state is cleared and the event handled before the checks, so even a refused drop
      // ends the pending drag.
      e.Handled = true;

      Point position = e.GetPosition( this.dragTarget );
      if ( position.X < 0 || position.X > this.dragTarget.ActualWidth || position.Y < 0 || position.Y > this.dragTarget.ActualHeight )
      {
        return;
      }

      object data = e.Data.GetData( this.format.Name );
      if ( data == null )
      {
        return;
      }

      // Items from the valid list are added; items from the selected list are removed.
      if ( this.dragSource == this.validFeaturesList )
      {
        this.AddValidFeaturesToSelectedList( data as IList );
      }
      else if ( this.dragSource == this.selectedFeaturesList )
      {
        this.RemoveSelectedFeaturesFromList( data as IList );

        // scroll the selection into view
        this.selectedFeaturesList.ScrollIntoView( this.selectedFeaturesList.SelectedItem );
      }
    }

    /// <summary>
    /// Converts the point from this control's coordinates into those of the adorned list and passes
    /// them to SetOffsets; without an adorner nothing happens.
    /// </summary>
    private void UpdateDragAdornerLocation( Point moveTo )
    {
      if ( this.dragAdorner == null )
      {
        return;
      }

      // Applies a New 'Locatoin' value to the TranslateTransform and ...
      Point location = base.TranslatePoint( moveTo, this.dragAdorner.AdornedElement );
      this.dragAdorner.SetOffsets( location.X, location.Y );
      // to re-display the DragAdorner at the Correct Location
      // Trigger at UI-Layer
    }

    /// <summary>
    /// Builds a semi-transparent picture of the dragged names and adds it to this control's adorner
    /// layer over the list the drag began in; returns the layer so the caller can remove the
    /// adorner later, or null when there is no drag data or no layer, in which case no adorner
    /// exists.
    /// </summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    [SuppressMessage( "Microsoft.Mobility", "CA1601:DoNotUseAdvancedApis" )]
    private AdornerLayer InitializeAdornerLayer( FrameworkElement adornedElement )
    {
      // return if there are no selected Elements
      if ( this.dragData == null )
      {
        return null;
      }

      AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer( this );
      if ( adornerLayer == null )
      {
        // without an Adorner layer we will not use the dag adorner, i would return null, because we cannot work without an AdornerLayer
        return null;
      }

      ExtendedListBox listBox = new ExtendedListBox();
      listBox.HorizontalAlignment = HorizontalAlignment.Left;
      listBox.VerticalAlignment = VerticalAlignment.Center;

      List<string> selectedItems = new List<string>();
      double maxNameLength = 1;

      // use reflection to determine the localized Name of every selected item 
      // and calculate the maximum width of the displayed string
      // store the localized items in the List<string>
      IList itemsList = this.dragData as IList;
      // Items without a NameLocalized property are skipped and take no room in the picture.
      if ( itemsList != null && itemsList.Count > 0 )
      {
        foreach ( object obj in itemsList )
        {
          PropertyInfo aPInfo = obj.GetType().GetProperty( "NameLocalized" );
          if ( aPInfo != null )
          {
            object propValue = aPInfo.GetValue( obj, null );
            string value = propValue.ToString();
            selectedItems.Add( value );
            maxNameLength = maxNameLength > value.Length ? maxNameLength : value.Length;
          }
        }
      }

      // determine the real width of a character ...
      FormattedText aText = new FormattedText( "A", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface( ApplicationOptions.FontFamily ), this.FontSize, this.Foreground );
      // Width is the longest name's character count times the width of "A": a 9-character name
      // with an "A" 7 pixels wide gives 63. With no names the count stays 1, giving one
      // character's width and, from the height below, zero height.
      maxNameLength *= aText.Width;

      listBox.ItemsSource = selectedItems;

      listBox.UpdateLayout();

      VisualBrush brush = new VisualBrush( listBox );
      // Height is one text line per name; three names at 16 pixels give 48.
      this.dragAdorner = new DragAdorner( adornedElement, new Size( maxNameLength, aText.Height * selectedItems.Count ), brush );

      this.dragAdorner.Opacity = 0.3;
      adornerLayer.Add( this.dragAdorner );
      // Recorded so OnPreviewMouseMove can remove it when DoDragDrop returns.
      this.dragAdorners.Add( this.dragAdorner );

      return adornerLayer;
    }
    #endregion
  }
}
