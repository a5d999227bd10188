/*
 * User control code-behind that exposes a boolean AreViewRelatedItemsVisible dependency property,
 * false by default, and hands routed command execution and can-execute queries straight to
 * ApplicationCommandManager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using Zenlelio.Micro.Application;

namespace CyriTix.Controls
{
    public partial class MultiModeDimensionViewControl : UserControl
    {
        public MultiModeDimensionViewControl()
        {
            InitializeComponent();
        }

        public bool AreViewRelatedItemsVisible
        {
            get { return (bool)GetValue(AreViewRelatedItemsVisibleProperty); }
            set { SetValue(AreViewRelatedItemsVisibleProperty, value); }
        }

        public static readonly DependencyProperty AreViewRelatedItemsVisibleProperty =
        DependencyProperty.Register("AreViewRelatedItemsVisible", typeof(bool), typeof(MultiModeDimensionViewControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// These handlers keep no logic of their own, so ApplicationCommandManager alone decides
        /// what a command does and when it is enabled.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        protected void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }
    }
}
