/*
 * Makes the tree view's current selection available as the bindable SelectedItem dependency
 * property, copying it across on every selection change.
 */
#region References

using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro;
using Zenlelio.Micro.Resources;

#endregion //References

namespace Zenlelio.Micro.Controls
{
  /// <summary>
  /// Interaction logic for TestResultTreeControl.xaml
  /// </summary>
  public partial class TestResultTreeControl : UserControl
  {
    #region Attributes

    public static readonly DependencyProperty SelectedItemProperty =
      DependencyProperty.Register("SelectedItem", typeof(Object), typeof(TestResultTreeControl),
      new UIPropertyMetadata(null));

    #endregion

    #region Constructor

    public TestResultTreeControl()
    {
      InitializeComponent();
    }

    #endregion

    #region Properties

    public Object SelectedItem
    {
      get { return this.GetValue(SelectedItemProperty); }
      set { this.SetValue(SelectedItemProperty, value); }
    }

    #endregion

    #region Eventhandler

    /// <summary>
    /// TreeView.SelectedItem is read-only, so this copy is how the selection reaches SelectedItem.
    /// The flow goes one way only: setting SelectedItem from outside does not change the tree, and
    /// a cleared selection copies null.
    /// </summary>
    private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      TreeView treeView = sender as TreeView;
      if (treeView != null)
      {
        this.SelectedItem = treeView.SelectedItem;
      }
    }
    #endregion

  }//End of class TestResultTreeControl
}//End of namespace Zenlelio.Micro.Controls
