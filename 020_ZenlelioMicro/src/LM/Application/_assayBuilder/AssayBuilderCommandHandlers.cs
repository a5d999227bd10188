/*
 * Binds the four assay builder commands to handlers when the module starts with a UI. Every
 * can-execute and execute handler creates a new AssayBuilderViewModel, so no view model state is
 * kept between calls. Availability is read anew on each query, and each execution runs its command
 * on a separate instance. All four commands use the same IsAvailable test and differ only in which
 * view model method they call.
 */
namespace Zenlelio.Micro.LM.Application._assayBuilder
{
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.ViewModels;

    using Reflection;

    /// <summary>
    /// Registers the command handlers of the assay builder.
    /// </summary>
    [PlugIn(typeof(IApplicationModule))]
    public class AssayBuilderCommandHandlers : ApplicationModule
    {
        #region Initialize

        /// <summary>
        /// Calls <see cref="Initialize"/>
        /// </summary>
        public override void InitializeWithUI()
        {
            // Initialize is internal, so this override is where the module's UI start triggers the
            // registration.
            this.Initialize();
        }

        /// <summary>
        /// Initializes the command bindings. 
        /// </summary>
        internal void Initialize()
        {
            // These are class-level bindings, each pairing an ExtendedCommands entry with its
            // execute and can-execute handlers; the handlers are static, so the delegates capture
            // no instance of this module.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ASSAYBuilderStartOnly, ASSAYBuilderStartOnly, ASSAYBuilderStartOnlyCanExecute);
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ASSAYBuilderProtocolDevelopment, ASSAYBuilderProtocolDevelopment, ASSAYBuilderProtocolDevelopmentCanExecute);
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ASSAYBuilderSendImage, ASSAYBuilderSendImage, ASSAYBuilderSendImageCanExecute);
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ASSAYBuilderView, ASSAYBuilderView, ASSAYBuilderViewCanExecute);
        }
        #endregion

        #region CAL Commands

        #region ASSAY Builder Commands

        /// <summary>
        /// The ASSAYBuilderStartOnly can execute.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderStartOnlyCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // A new view model is built on every query, and WPF re-queries can-execute often, so
            // each query costs one construction.
            var abvm = new AssayBuilderViewModel();
            e.CanExecute = (abvm.IsAvailable);
        }

        /// <summary>
        /// Execute ASSAYBuilderStartOnly
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderStartOnly(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // This runs on a new view model that is separate from the one used to decide
            // CanExecute.
            var abvm = new AssayBuilderViewModel();
            abvm.StartOnlyCommand();
        }

        /// <summary>
        /// The ASSAYBuilderProtocolDevelopment can execute.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderProtocolDevelopmentCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Uses the same availability test as the start-only command, so all four commands are
            // enabled or disabled together.
            var abvm = new AssayBuilderViewModel();
            e.CanExecute = (abvm.IsAvailable);
        }

        /// <summary>
        /// Execute ASSAYBuilderProtocolDevelopment
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderProtocolDevelopment(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Like the other execute handlers, this calls its command on a new instance.
            var abvm = new AssayBuilderViewModel();
            abvm.ProtocolDevelopmentCommand();
        }

        /// <summary>
        /// The ASSAYBuilderSendImage can execute.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderSendImageCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Uses the same IsAvailable test as the other three commands.
            var abvm = new AssayBuilderViewModel();
            e.CanExecute = (abvm.IsAvailable);
        }

        /// <summary>
        /// Execute ASSAYBuilderSendImage
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderSendImage(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Sending runs on a view model created just for this call.
            var abvm = new AssayBuilderViewModel();
            abvm.SendImageCommand();
        }

        /// <summary>
        /// The ASSAYBuilderView can execute.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderViewCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Uses the same IsAvailable test again, on a new instance.
            var abvm = new AssayBuilderViewModel();
            e.CanExecute = (abvm.IsAvailable);
        }

        /// <summary>
        /// Execute ASSAYBuilderView
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void ASSAYBuilderView(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Viewing also runs on a view model created for this call only.
            var abvm = new AssayBuilderViewModel();
            abvm.ViewCommand();
        }
        #endregion
        #endregion
    }
}
