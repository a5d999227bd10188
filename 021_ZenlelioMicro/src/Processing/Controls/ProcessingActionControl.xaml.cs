/*
 * Code-behind that only loads the markup of the single-or-batch apply control.
 */
namespace Zenlelio.Micro.Processing.Controls
{
  public partial class ProcessingActionControl : CoreControls.ExtendedUserControl
  {
    public ProcessingActionControl() => this.InitializeComponent();
  }
}
