/*
 * Option panel that owns a VivaTome parameter view model created in its constructor, and keeps
 * that view model's Viewer pointing at the current DataContext whenever the DataContext changes.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
  public partial class VivaTomeDisplayOptionsControl : ExtendedUserControl
  {
    /// <summary>
    /// The registered default is null; the constructor replaces it with a fresh view model per
    /// instance.
    /// </summary>
    public static readonly DependencyProperty VivaTomeParameterViewModelProperty = DependencyProperty.Register("VivaTomeParameterViewModel", typeof (VivaTomeParameterViewModel), typeof (VivaTomeDisplayOptionsControl), new UIPropertyMetadata(null));

    public VivaTomeDisplayOptionsControl()
    {
      this.InitializeComponent();
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.VivaTomeDisplayOptionsControl_DataContextChanged);
      this.VivaTomeParameterViewModel = new VivaTomeParameterViewModel();
    }

    public VivaTomeParameterViewModel VivaTomeParameterViewModel
    {
      get => (VivaTomeParameterViewModel) this.GetValue(VivaTomeDisplayOptionsControl.VivaTomeParameterViewModelProperty);
      set => this.SetValue(VivaTomeDisplayOptionsControl.VivaTomeParameterViewModelProperty, value);
    }

    private void VivaTomeDisplayOptionsControl_DataContextChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      // The as cast sets Viewer to null when the new DataContext is not an ImageViewModel, so the
      // view model never holds an outdated viewer.
      this.VivaTomeParameterViewModel.Viewer = this.DataContext as ImageViewModel;
    }
  }
}
