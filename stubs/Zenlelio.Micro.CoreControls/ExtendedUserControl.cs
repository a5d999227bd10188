// Stand-in for ExtendedUserControl of the absent control library Zenlelio.Micro.CoreControls: the user control that the suite's views derive from.
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A UserControl with a base handler for the routed commands of its command bindings.
    /// </summary>
    public class ExtendedUserControl : UserControl
    {
        /// <summary>
        /// Base handler of a routed command that the view does not handle itself: the command is
        /// left unhandled, so it goes on routing to the elements above.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Base query of a routed command that the view does not answer itself: left unanswered, so
        /// the elements above decide.
        /// </summary>
        protected void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }
    }
}
