/*
 * Code-behind for the 2.5D position list series control. It ties the list's move and delete
 * buttons to the selected row and asks for confirmation before clearing the whole list.
 * Double-clicking a row loads that position. Commands other than RemoveAll go straight to the base
 * ExtendedUserControl handler, and every command reaching this handler is marked handled.
 */
using System.Windows;
using Zenlelio.Micro;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Controls;

namespace CyriTix.Controls
{
    public partial class Image2_5dPositionListSeriesControl : ExtendedUserControl
    {
        public Image2_5dPositionListSeriesControl()
        {
            InitializeComponent();
            // Each item is cast to ButtonBase as it is enumerated, so all of the list's control
            // items must be buttons.
            foreach (ButtonBase bbItem in this.positionList.ListControlItems)
            {
				RoutedCommand command = bbItem.Command as RoutedCommand;
                if (command != null)
                {
                    // Only the row-specific commands get a binding. It tracks SelectedIndex, so
                    // the parameter follows the selection as it changes instead of being fixed at
                    // construction. Other commands keep whatever parameter their markup gives
                    // them.
                    switch (command.Name)
                    {
                        case "MoveUpByLine":
                        case "MoveDownByLine":
                        case "Delete":
                            {
                                Binding binding = new Binding();
                                binding.Source = this.positionList;
                                binding.Path = new PropertyPath("SelectedIndex");
                                bbItem.SetBinding(ButtonBase.CommandParameterProperty, binding);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ExtendedCommands.RemoveAll)
            {
                string title = Localizer.Instance.GetString("Image2.5dPositionListSeriesControl_RemoveAllCaption"
                                                            ,"Clear list");

                string msg = Localizer.Instance.GetString("Image2.5dPositionListSeriesControl_RemoveAllMessage"
                                                            ,"Do you really want to remove all items from the position list?");

                // RemoveAll reaches the base handler only when the user answers Yes in a message
                // box owned by the main window.
                if (System.Windows.MessageBoxResult.Yes == ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, msg, title, MessageBoxButton.YesNo))
                {
                    base.RoutedCommandExecuted(sender, e);
                }
            }
            else
            {
                base.RoutedCommandExecuted(sender, e);
            }
            // The event is marked handled even after a No answer. This stops the command from
            // routing further up the element tree, so no ancestor can clear the list without the
            // prompt.
            e.Handled = true;
        }

        private void OnPositionListItemDoubleClick(object sender, RoutedEventArgs args)
        {
            // Only double-clicks raised by the position list itself are acted on.
            if (sender == this.positionList)
            {
                FrameworkElement element = args.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    if (element.DataContext != null)
                    {
                        // The clicked element's DataContext identifies the row. A click on text
                        // inside the third row finds the third item, index 2. Elements whose
                        // DataContext is not a list item give -1 and are ignored.
                        int index = this.positionList.Items.IndexOf(element.DataContext);
                        if (index != -1)
                        {
                            // The row index is passed as the command parameter with the list as
                            // target, matching how the move and delete buttons receive
                            // SelectedIndex.
                            ExtendedCommands.LoadPositionFromSeries.Execute(index, this.positionList);
                        }
                    }
                }
            }
        }
    }
}
