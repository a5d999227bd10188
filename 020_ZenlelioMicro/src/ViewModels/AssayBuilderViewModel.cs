/*
 * Provides the user actions that start the external analysis application in one of its modes, all
 * through the shared manager instance. Each command sets the manager's call mode and then runs the
 * common start routine. That routine copies the current license state into the manager, shows a
 * wait cursor, and turns any start failure into a message box. IsAvailable decides whether the
 * actions apply at all.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides the commands to start ASSAYBuilder in its different modes.
    /// </summary>
    public class AssayBuilderViewModel
    {
        /// <summary>
        /// CTor
        /// </summary>
        public AssayBuilderViewModel()
        {
        }

        /// <summary>
        /// Returns true if ASSAYBuilder is installed
        /// and if the user has one license for an appropriate analyst module.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // False whenever the manager found no usable installation; otherwise at least one
                // of the five analyst licenses is needed, and they are read fresh on each get.
                if (!AssayBuilderManager.Instance.IsAssayBuilderInstalled)
                {
                    return false;
                }
                if (ZENLicensor.IsLicensed(ZENLicenseID.AB_CellCycle) ||
                    ZENLicensor.IsLicensed(ZENLicenseID.AB_Membrane) ||
                    ZENLicensor.IsLicensed(ZENLicenseID.AB_Morphology) ||
                    ZENLicensor.IsLicensed(ZENLicenseID.AB_Motility) ||
                    ZENLicensor.IsLicensed(ZENLicenseID.AB_Physiology))
                {
                    return true;
                }
                return false;
            }
        }

        public void StartOnlyCommand()
        {
            // StartOnly is refused while a client exists and a matching process runs; the other
            // commands go ahead and reuse the running client.
            if (AssayBuilderManager.Instance.IsAssayBuilderRunning)
            {
                Localizer localizer = Localizer.Instance;
                string caption = localizer.GetString("AssayBuilder_MessageBoxCaption", "ZIS ASSAYBuilder Message");
                string text = localizer.GetString("AssayBuilder_IsAlreadyRunning", "ASSAYBuilder is already running.");
                ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow,
                                        text,
                                        caption,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                return;
            }

            // The mode must be set before the start routine, since the manager returns without
            // action while it is None.
            AssayBuilderManager.Instance.AssayBuilderCallMode = AssayBuilderManager.ServiceCallMode.StartOnly;
            StartAssayBuilder();
        }

        /// <summary>
        /// To develop protocols.
        /// </summary>
        public void ProtocolDevelopmentCommand()
        {
            AssayBuilderManager.Instance.AssayBuilderCallMode = AssayBuilderManager.ServiceCallMode.ProtocolDevelopment;
            StartAssayBuilder();
        }

        /// <summary>
        /// To analyze current ZVI image in protocols.
        /// </summary>
        public void SendImageCommand()
        {
            AssayBuilderManager.Instance.AssayBuilderCallMode = AssayBuilderManager.ServiceCallMode.SendImage;
            StartAssayBuilder();
        }

        /// <summary>
        /// To view results of protocols.
        /// </summary>
        public void ViewCommand()
        {
            AssayBuilderManager.Instance.AssayBuilderCallMode = AssayBuilderManager.ServiceCallMode.View;
            StartAssayBuilder();
        }

        /// <summary>
        /// Starts ASSAYBuilder.
        /// </summary>
        private static void StartAssayBuilder()
        {
            // Licenses are copied on every start so the manager's list matches the licensor's
            // current state.
            AssayBuilderManager.Instance.IsLicensedCellCycleAnalyst = ZENLicensor.IsLicensed(ZENLicenseID.AB_CellCycle);
            AssayBuilderManager.Instance.IsLicensedMembraneAnalyst = ZENLicensor.IsLicensed(ZENLicenseID.AB_Membrane);
            AssayBuilderManager.Instance.IsLicensedMorphologyAnalyst = ZENLicensor.IsLicensed(ZENLicenseID.AB_Morphology);
            AssayBuilderManager.Instance.IsLicensedMotilityAnalyst = ZENLicensor.IsLicensed(ZENLicenseID.AB_Motility);
            AssayBuilderManager.Instance.IsLicensedPhysiologyAnalyst = ZENLicensor.IsLicensed(ZENLicenseID.AB_Physiology);

            // The saved cursor is restored both in the catch, before the message box, and in
            // finally.
            Cursor oldCursor = System.Windows.Application.Current.MainWindow.Cursor;
            System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

            Localizer localizer = Localizer.Instance;
            string caption = localizer.GetString("AssayBuilder_MessageBoxCaption", "ZIS ASSAYBuilder Message");
            string text = string.Empty;

            try
            {
                AssayBuilderManager.Instance.StartAssayBuilder();
            }
            catch (Exception ex)
            {
                text = ex.Message;
                // The manager's message for an unsaved or wrongly formatted image is swapped for a
                // localized hint; any other message is shown as it is.
                if (ex.Message.Contains("ZVI files"))
                {
                    text = localizer.GetString("AssayBuilder_NeedSavedZVIFiles",
                                               "ASSAYBuilder can only work with saved ZVI files.\nPlease save current document in ZVI format.");
                }
                // Restored before the modal box so the wait cursor is not shown while the user
                // reads the message.
                System.Windows.Application.Current.MainWindow.Cursor = oldCursor;
                ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow,
                                        text,
                                        caption,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
            }
            finally
            {
                // Covers the success path, where the catch does not run.
                System.Windows.Application.Current.MainWindow.Cursor = oldCursor;
            }
        }
    }
}
