/*
 * Base for dye editor controls that switch between a read-only view and an editor. IsEditing can
 * be true only while CanEdit is true, and a click on the read-only view enters edit mode. While
 * editing, the control listens to its window's PreviewMouseDown, so a press outside Editor leaves
 * edit mode. Turning IsEditing off calls the LeaveEditMode override before the window hook is
 * removed. Subclasses supply Editor and may override LeaveEditMode, OnCanEditChanged and
 * OnIsEditingChanged.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Purl.Net.Exeml;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Controls
{
  public abstract class ExemlControl : ExtendedUserControl
  {
    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
      "IsEditing", typeof(bool), typeof(ExemlControl), new FrameworkPropertyMetadata(false,
      FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
      new PropertyChangedCallback(OnIsEditingChanged),
      new CoerceValueCallback(CoerceIsEditing)));

    public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register(
      "CanEdit", typeof(bool), typeof(ExemlControl), new FrameworkPropertyMetadata(false,
      FrameworkPropertyMetadataOptions.AffectsRender,
      new PropertyChangedCallback(OnCanEditChanged)));

    protected abstract FrameworkElement Editor { get; }

    internal ExemlControl()
    {
    }

    public bool IsEditing
    {
      get { return (bool)GetValue(IsEditingProperty); }
      set { SetValue(IsEditingProperty, value); }
    }
    public bool CanEdit
    {
      get { return (bool)GetValue(CanEditProperty); }
      set { SetValue(CanEditProperty, value); }
    }

    internal virtual void OnReadOnlyViewClicked(object sender, MouseButtonEventArgs e)
    {
      if (this.CanEdit && (this.IsEditing == false))
      {
        this.IsEditing = true;
        // The click is consumed only when it actually starts editing.
        e.Handled = true;
      }
    }
    protected static void LeaveEditMode(DataGrid grid)
    {
      // A row being edited is committed first, otherwise a row being added. If the grid then
      // cannot commit its own edit, that edit is cancelled so the grid does not stay in edit mode.
      var editableView = (System.ComponentModel.IEditableCollectionView)grid.Items;
      if (editableView.IsEditingItem)
      {
        editableView.CommitEdit();
      }
      else if (editableView.IsAddingNew)
      {
        editableView.CommitNew();
      }

      if (grid.CommitEdit() == false)
      {
        grid.CancelEdit();
      }
    }
    protected virtual void LeaveEditMode()
    {
    }
    protected virtual void OnCanEditChanged()
    {
    }
    protected virtual void OnIsEditingChanged()
    {
      var window = ExtendedVisualTreeHelper.FindAncestor<Window>(this);
      // A control that is not yet inside a window gets no hook.
      if (window != null)
      {
        if (this.IsEditing)
        {
          window.PreviewMouseDown += OnWindowPreviewMouseDown;
        }
        else
        {
          window.PreviewMouseDown -= OnWindowPreviewMouseDown;
        }
      }
    }

    private static void OnIsEditingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var exemlControl = (ExemlControl)sender;
      if ((bool)e.NewValue == false)
      {
        exemlControl.LeaveEditMode();
      }
      exemlControl.OnIsEditingChanged();
    }
    private static void OnCanEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var exemlControl = (ExemlControl)sender;
      // Re-coercion uses IsEditing's stored base value. If IsEditing was set to true while CanEdit
      // was false, it reads false, and it becomes true once CanEdit turns true.
      exemlControl.CoerceValue(ExemlControl.IsEditingProperty);
      exemlControl.OnCanEditChanged();
    }
    private static object CoerceIsEditing(DependencyObject d, object baseValue)
    {
      var exemlControl = (ExemlControl)d;
      return (bool)baseValue && exemlControl.CanEdit;
    }
    private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Handled == false)
      {
        var cursor = Mouse.OverrideCursor;
        // The working cursor shows while the command runs, and the previous override is restored
        // even if the command throws.
        Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;
        try
        {
          ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
        finally
        {
          Mouse.OverrideCursor = cursor;
        }
      }
      // The event is marked handled whether or not this handler ran the command, so it routes no
      // further.
      e.Handled = true;
    }
    private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (e.Handled == false)
      {
        ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
      }
      e.Handled = true;
    }
    private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Any mouse press in the window outside the editor ends editing; presses inside Editor are
      // ignored.
      if ((sender is Window) && (this.Editor.IsMouseOver == false))
      {
        this.LeaveEditMode();
        this.IsEditing = false;
      }
    }
  }
}
