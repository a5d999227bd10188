/*
 * Runs the command assigned to a programmable key when SoftKeysManager reports that the key was
 * executed. It looks the command up by name in the application command manager and passes the
 * stored parameter. If the command is missing or cannot execute, it logs a localized warning
 * instead. On UI shutdown it unsubscribes and persists the executables.
 */
namespace Zenlelio.Micro.Devices.Mtb {
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    [PlugIn(typeof(IApplicationModule))]
    public class SoftKeysCommandHandler : ApplicationModule {

        #region Methods

        public override void InitializeWithUI() {
            this.Initialize();
        }

        public override void UnitializeWithUI() {
            SoftKeysManager.Instance.SoftKeyExecutedEvent -= SoftKeysManager_SoftKeyExecutedEvent;

            SoftKeysManager.Instance.PersistExecutables();
        }

        internal void Initialize() {
            // Removing before adding keeps a repeated Initialize from registering the handler
            // twice, which would run each key press twice.
            SoftKeysManager.Instance.SoftKeyExecutedEvent -= SoftKeysManager_SoftKeyExecutedEvent;
            SoftKeysManager.Instance.SoftKeyExecutedEvent += SoftKeysManager_SoftKeyExecutedEvent;
        }

        private void SoftKeysManager_SoftKeyExecutedEvent(object sender, SoftKeyExecutedEventArgs e) {
            // Keys with no assigned command are ignored without any warning.
            if (string.IsNullOrEmpty(e.Command)) {
                return;
            }

            var rCommand = ApplicationCommandManager.Instance.OpenRoutedCommand(e.Command);
            // Both a missing command and one whose CanExecute is false lead to the warning, which
            // names the key through e.Name.
            if (rCommand != null && rCommand.CanExecute(e.CommandParameter, null)) {
                rCommand.Execute(e.CommandParameter, null);
            } else {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning,
                    Localizer.Instance.GetStringFormat("CustomizeSoftKeysControl_SoftKeyNotExecutedWarning", "The soft key '{0}' couldn't be executed!", e.Name)));
            }
        }

        #endregion Methods
    }
}
