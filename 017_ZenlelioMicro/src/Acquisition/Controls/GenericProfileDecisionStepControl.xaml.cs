/*
 * Lets the user pick one scanning profile from a list and move the wizard on by double-clicking an
 * item. The selection handler keeps one item selected by restoring the last selection whenever the
 * selection becomes empty. A double-click starts a short, one-shot dispatcher timer. The timer's
 * tick asks the parent wizard, found through the DataContext, to move to the next step, so the
 * step change runs after the mouse handler has returned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// UserControl to let the user decide for a scanning profile out of a list.
  /// </summary>
  public partial class GenericProfileDecisionStepControl : ExtendedUserControl
  {
    /// <summary>
    /// Holds the last selected list item to restore if the user deselects an item.
    /// </summary>
    private object lastSelectedListItem;

    /// <summary>
    /// Holds the timer responsible for moving to the next wizard step.
    /// </summary>
    private DispatcherTimer moveToNextStepTimer;

    /// <summary>
    /// Creates a new instance of the <see cref="GenericProfileDecisionStepControl"/> class.
    /// </summary>
    public GenericProfileDecisionStepControl()
    {
      this.InitializeComponent();

      if (ObjectObserver.Instance.TrackUIElements)
      {
        ObjectObserver.Instance.Register(this);
      }
    }

    /// <summary>
    /// Resets the selection if the user deselects an item.
    /// <remarks>
    /// Only single selection should be possible, so if the user ties to deselect an item
    /// the selected item is restore by this method.
    /// </remarks>
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">A <see cref="SelectionChangedEventArgs"/> instance with the event data.</param>
    private void OptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // When the selection is cleared, the previous item is put back: if A was selected and then
      // deselected, SelectedItem becomes A again. If no item was ever selected, the restored value
      // is null and the list stays empty.
      if (optionsListBox.SelectedItem == null)
      {
        optionsListBox.SelectedItem = this.lastSelectedListItem;
      }

      this.lastSelectedListItem = optionsListBox.SelectedItem;
    }


    /// <summary>
    /// Handles the <see cref="Control.MouseDoubleClick"/> event for the control list box items.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">A <see cref="MouseButtonEventArgs"/> instance with the event data.</param>
    private void OptionsListItem_DoubleClick(object sender, MouseButtonEventArgs e)
    {
      this.StartMoveToNextStepTimer();
    }


    /// <summary>
    /// Starts the move to next step timer.
    /// </summary>
    private void StartMoveToNextStepTimer()
    {
      // The timer is created once and reused. Its Tick handler is attached only here, so repeated
      // double-clicks never add duplicate handlers.
      if (this.moveToNextStepTimer == null)
      {
        this.moveToNextStepTimer = new DispatcherTimer();
        this.moveToNextStepTimer.Interval = TimeSpan.FromMilliseconds(100);
        this.moveToNextStepTimer.Tick += this.MoveToNextStepTimer_Tick;
      }

      // Stopping first restarts the 100 ms interval, so a quick burst of double-clicks leads to a
      // single tick.
      this.StopMoveToNextStepTimer();
      this.moveToNextStepTimer.IsEnabled = true;
      this.moveToNextStepTimer.Start();
    }


    /// <summary>
    /// Stops the move to next step timer.
    /// </summary>
    private void StopMoveToNextStepTimer()
    {
      // This requires the timer to exist. Both callers run only after StartMoveToNextStepTimer has
      // created it.
      this.moveToNextStepTimer.Stop();
      this.moveToNextStepTimer.IsEnabled = false;
    }


    /// <summary>
    /// Handles the <see cref="DispatcherTimer.Tick"/> event of the <see cref="moveToNextStepTimer"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void MoveToNextStepTimer_Tick(object sender, EventArgs e)
    {
      // A DispatcherTimer repeats until it is stopped, so stopping it here makes the tick fire
      // only once per start.
      this.StopMoveToNextStepTimer();

      WizardStepBase wizardStep = this.DataContext as WizardStepBase;
      // If the DataContext is not a WizardStepBase, the tick does nothing.
      if (wizardStep != null)
      {
        wizardStep.ParentWizard.MoveToNextStep();
      }
    }
  }
}
