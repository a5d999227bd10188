/*
 * Classifies focus strategy modes into families (surface kind, software, hardware or definite
 * focus, surface update action) and converts between a focus strategy plus its hardware options
 * and the simpler autofocus strategy mode. Every method is static and keeps no state. Most are
 * plain switches over the mode enum. Several build on each other: the surface options and the
 * surface-determination checks call GetFocusSurfaceMode, and the strategy-to-autofocus mapping
 * calls IsHardwareAutofocusStrategy. AdaptSetupFromAutofocusStrategyMode writes into a passed
 * setup. CheckAutoFocusPossibility reads the initialization settings and microscope singletons.
 */
using System;

using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;

using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
	#region FocusHelper
    /// <summary>
	/// Methods to do common task on supports points and focus surface
	/// </summary>
	public static class FocusHelper
    {
        #region public methods
        /// <summary>
        /// Returns the surface mode referring to the strategy mode
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>Surface mode added to the focus strategy</returns>
        /// <remarks>Used to display surface controls only when they are needed</remarks>
        public static FocusSurfaceMode GetFocusSurfaceMode(this FocusStrategyMode strategyMode)
        {
            // Every branch of the switch below overwrites this value, so the enum's default never
            // reaches the caller.
            FocusSurfaceMode surfaceMode = new FocusSurfaceMode();

            // The "AsStartFor" and "UpdatedBy" variants share the surface kind of their base
            // surface mode. Anything without a surface falls to NoSurface, including None,
            // FixedPosition and the plain autofocus or definite focus modes.
            switch (strategyMode)
            {
                case FocusStrategyMode.GlobalFocusSurface:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus:
                    surfaceMode = FocusSurfaceMode.GlobalSurface;
                    break;
                case FocusStrategyMode.LocalFocusSurface:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus:
                    surfaceMode = FocusSurfaceMode.LocalSurface;
                    break;
                default:
                    surfaceMode = FocusSurfaceMode.NoSurface;
                    break;
            }

            return surfaceMode;
        }

        /// <summary>
        /// Returns if given strategy mode is a software auto focus relative strategy.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>True if strategy mode is software auto focus relative strategy</returns>
        public static bool IsRelativeSoftwareAutofocusStrategy(this FocusStrategyMode strategyMode)
        {
            // Only combined modes count here, where software autofocus works together with
            // definite focus or a focus surface. Plain SoftwareAutofocus and
            // SoftwareAutofocusAsReferenceForDefiniteFocus return false, although
            // IsSoftwareAutofocusStrategy accepts them.
            switch (strategyMode)
            {
                case FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns if given strategy mode is a focus action strategy
        /// </summary>
        /// <param name="strategyMode">Strategy Mode</param>
        /// <returns>True if strategy mode is focus action strategy.</returns>
        public static bool IsFocusActionStrategy(FocusStrategyMode strategyMode)
        {
            // The list is inverted: only the four modes that focus without running an action
            // return false. Every other mode returns true, including any enum value added later.
            switch (strategyMode)
            {
                case FocusStrategyMode.None:
                case FocusStrategyMode.FixedPosition:
                case FocusStrategyMode.LocalFocusSurface:
                case FocusStrategyMode.GlobalFocusSurface:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns if given strategy mode is a software auto focus related strategy.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>True if strategy mode is software auto focus simple or relative strategy</returns>
        public static bool IsSoftwareAutofocusStrategy(this FocusStrategyMode strategyMode)
        {
            // Accepts the five combined modes from IsRelativeSoftwareAutofocusStrategy plus the
            // two modes that run software autofocus without a surface.
            switch (strategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocus:
                case FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus:
                case FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns if given strategy mode is a hardware auto focus related strategy.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>True if strategy mode is hardware auto focus simple or relative strategy</returns>
        public static bool IsHardwareAutofocusStrategy(FocusStrategyMode strategyMode)
        {
            // No hardware mode is combined with definite focus, so the hardware and definite focus
            // families never overlap.
            switch (strategyMode)
            {
                case FocusStrategyMode.HardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns if given strategy mode is a definite focus related strategy.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>True if strategy mode is definite focus simple or relative strategy</returns>
        public static bool IsDefiniteFocusStrategy(this FocusStrategyMode strategyMode)
        {
            // SoftwareAutofocusAsReferenceForDefiniteFocus and
            // DefiniteFocusAsStartForSoftwareAutofocus also appear in IsSoftwareAutofocusStrategy,
            // so one mode can belong to both families.
            switch (strategyMode)
            {
                case FocusStrategyMode.DefiniteFocus:
                case FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus:
                case FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a auto focus strategy mode from given strategy mode.
        /// The hardware options are used to decide if a pure hardware autofocus strategy
        /// or a combined software/hardware autofocus strategy should be returned.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <param name="hardwareAutofocusOptions">Options of the simple or relative hardware autofocus strategy</param>
        /// <returns>Auto focus strategy mode.</returns>
        public static AutofocusStrategyMode GetAutofocusStrategyModeFromFocusStrategy(FocusStrategyMode strategyMode, HardwareAutofocusStrategyOptions hardwareAutofocusOptions)
        {
            // Any mode outside the hardware family maps to SoftwareAutofocus, even None or a pure
            // definite focus mode. For example, GlobalFocusSurfaceUpdatedByDefiniteFocus yields
            // SoftwareAutofocus.
            AutofocusStrategyMode autofocusStrategyMode = AutofocusStrategyMode.SoftwareAutofocus;

            if (IsHardwareAutofocusStrategy(strategyMode))
            {
                // The options are dereferenced only in the hardware branch, so for other modes a
                // null argument is never touched. Example: HardwareAutofocus with
                // IsSupportedBySoftwareAutofocus true yields SoftwareAndHardwareAutofocus.
                if (hardwareAutofocusOptions.IsSupportedBySoftwareAutofocus)
                {
                    autofocusStrategyMode = AutofocusStrategyMode.SoftwareAndHardwareAutofocus;
                }
                else
                {
                    autofocusStrategyMode = AutofocusStrategyMode.HardwareAutofocus;
                }
            }
            return autofocusStrategyMode;
        }

        /// <summary>
        /// Returns a auto focus strategy mode from the given focus surface support points mode.
        /// The hardware options are used to decide if a pure hardware autofocus strategy
        /// or a combined software/hardware autofocus strategy should be used.
        /// </summary>
        /// <param name="supportPointsMode">Focus sursurface support points mode</param>
        /// <param name="hardwareAutofocusOptions">Options of the simple or relative hardware autofocus strategy</param>
        /// <returns>Auto focus strategy mode.</returns>
        public static AutofocusStrategyMode GetAutofocusStrategyModeFromSupportPointsMode(FocusSurfaceSupportPointsMode supportPointsMode, HardwareAutofocusStrategyOptions hardwareAutofocusOptions)
        {
            AutofocusStrategyMode autofocusStrategyMode = AutofocusStrategyMode.SoftwareAutofocus;

            // Same decision as the strategy-based overload, but keyed only on the support points
            // mode. Every support points mode other than HardwareAutofocus gives
            // SoftwareAutofocus.
            if (supportPointsMode == FocusSurfaceSupportPointsMode.HardwareAutofocus)
            {
                if (hardwareAutofocusOptions.IsSupportedBySoftwareAutofocus)
                {
                    autofocusStrategyMode = AutofocusStrategyMode.SoftwareAndHardwareAutofocus;
                }
                else
                {
                    autofocusStrategyMode = AutofocusStrategyMode.HardwareAutofocus;
                }
            }
            return autofocusStrategyMode;
        }

        /// <summary>
        /// Sets the focus strategy mode and options according to the given auto focus strategy mode.
        /// </summary>
        /// <param name="autofocusStrategyMode">Auto focus strategy mode</param>
        /// <param name="setup">Tiles setup to be adapted</param>
        public static void AdaptSetupFromAutofocusStrategyMode(AutofocusStrategyMode autofocusStrategyMode, FocusStrategySetup setup)
        {
            // This reverses GetAutofocusStrategyModeFromFocusStrategy for the plain modes.
            // SoftwareAndHardwareAutofocus becomes HardwareAutofocus with the flag set, which maps
            // back to SoftwareAndHardwareAutofocus. The SoftwareAutofocus case leaves the hardware
            // flag as it was. Unlisted values leave the setup unchanged.
            switch (autofocusStrategyMode)
            {
                case AutofocusStrategyMode.SoftwareAutofocus:
                    setup.StrategyMode = FocusStrategyMode.SoftwareAutofocus;
                    break;
                case AutofocusStrategyMode.HardwareAutofocus:
                    setup.StrategyMode = FocusStrategyMode.HardwareAutofocus;
                    setup.HardwareAutofocusOptions.IsSupportedBySoftwareAutofocus = false;
                    break;
                case AutofocusStrategyMode.SoftwareAndHardwareAutofocus:
                    setup.StrategyMode = FocusStrategyMode.HardwareAutofocus;
                    setup.HardwareAutofocusOptions.IsSupportedBySoftwareAutofocus = true;
                    break;
            }
        }

        /// <summary>
        /// Returns a detailed auto focus action type from given auto focus strategy mode.
        /// </summary>
        /// <param name="autofocusStrategyMode">Auto focus strategy mode</param>
        /// <returns>Auto focus action type</returns>
        public static Zenlelio.Micro.Metadata.FocusActionEventMetadata.FocusActionType GetFocusActionType(AutofocusStrategyMode autofocusStrategyMode)
        {
            // Each autofocus mode maps one-to-one onto the metadata action type of its run; software
            // and hardware together is the hardware run supported by software. Any other value is Unspecified.
            switch (autofocusStrategyMode)
            {
                case AutofocusStrategyMode.SoftwareAutofocus:
                    return Zenlelio.Micro.Metadata.FocusActionEventMetadata.FocusActionType.SoftwareAutofocusRun;

                case AutofocusStrategyMode.HardwareAutofocus:
                    return Zenlelio.Micro.Metadata.FocusActionEventMetadata.FocusActionType.HardwareAutofocusRun;

                case AutofocusStrategyMode.SoftwareAndHardwareAutofocus:
                    return Zenlelio.Micro.Metadata.FocusActionEventMetadata.FocusActionType.HardwareSupportedBySoftwareAutofocusRun;
            }
            return Zenlelio.Micro.Metadata.FocusActionEventMetadata.FocusActionType.Unspecified;
        }

        /// <summary>
        /// Returns if given auto focus strategy mode is a hardware or combined hardware/software auto focus strategy mode.
        /// </summary>
        /// <param name="autofocusStrategyMode">Auto focus strategy mode</param>
        /// <returns>True if auto focus strategy mode is a hardware or combined software/hardware auto focus strategy mode.</returns>
        public static bool IsHardwareAutofocusStrategyMode(AutofocusStrategyMode autofocusStrategyMode)
        {
            switch (autofocusStrategyMode)
            {
                case AutofocusStrategyMode.HardwareAutofocus:
                case AutofocusStrategyMode.SoftwareAndHardwareAutofocus:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the action to be used on the focus surface grid points 
        /// after the focus of the first element is determined.
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <returns>Update focus surface action</returns>
        public static FocusSurfaceUpdateAction GetFocusSurfaceUpdateAction(this FocusStrategyMode strategyMode)
        {
            // Only the "UpdatedBy" surface modes return an action. The "AsStartFor" variants and
            // all non-surface modes get None, so the surface grid points are not updated for them.
            switch (strategyMode)
            {
                case FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus:
                    return FocusSurfaceUpdateAction.SoftwareAutofocus;

                case FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus:
                    return FocusSurfaceUpdateAction.HardwareAutofocus;

                case FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus:
                    return FocusSurfaceUpdateAction.DefiniteFocus;

                default:
                    return FocusSurfaceUpdateAction.None;
            }
        }

        /// <summary>
        /// Returns the void setup of the focus surface
        /// </summary>
        /// <param name="acquisitionBlock">acquisition block</param>
        /// <returns>Void setup settings</returns>
        public static FocusSurfaceOptions GetFocusSurfaceOptions(AcquisitionBlock acquisitionBlock)
        {
            FocusStrategyMode focusStrategyMode = FocusStrategyMode.None;
            bool useZPositionFromTilesSetup = false;

            // The lookup asks the block for its FocusSetup helper. If the block has none, or it is
            // of another type, the cast yields null and the defaults None and false are used,
            // which gives NoSurface options.
            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
            if (focusSetup != null)
            {
                focusStrategyMode = focusSetup.FocusStrategy.StrategyMode;
                useZPositionFromTilesSetup = focusSetup.FocusStrategy.UseZPositionFromTilesSetup;
            }

            return GetFocusSurfaceOptions(focusStrategyMode, useZPositionFromTilesSetup);
        }

        /// <summary>
        /// Returns the void setup of the focus surface
        /// </summary>
        /// <param name="strategyMode">Focus strategy mode</param>
        /// <param name="useZPositionFromTilesSetup">Flag used to know if Z position defined in Tile Setup Settings dialog must be used</param>
        /// <returns>Void setup settings</returns>
        public static FocusSurfaceOptions GetFocusSurfaceOptions(FocusStrategyMode strategyMode, bool useZPositionFromTilesSetup)
        {
            FocusSurfaceOptions focusSurfaceOptions = new FocusSurfaceOptions();

            focusSurfaceOptions.SurfaceMode = GetFocusSurfaceMode(strategyMode);

            // UseFixedZPosition is assigned only for FixedPosition. For every other mode it keeps
            // whatever the FocusSurfaceOptions constructor gave it, even when
            // useZPositionFromTilesSetup is true.
            if (strategyMode == FocusStrategyMode.FixedPosition)
            {
                focusSurfaceOptions.UseFixedZPosition = useZPositionFromTilesSetup;
            }

            return focusSurfaceOptions;
        }

        /// <summary>
        /// Check the auto focus possibility
        /// </summary>
        /// <param name="cameraId">Camera used for acquisition</param>
        /// <param name="showWarningMessage">Show warning message or not</param>
        /// <returns>True if the autofocus is possible</returns>
        public static bool CheckAutoFocusPossibility(ComponentId cameraId, bool showWarningMessage)
        {
            // The section "Autofocus", key "SupportApoTome", defaults to false when the setting is
            // absent. When the setting is true, the method returns true at once without consulting
            // the microscope.
            bool supportApoTome = bool.TryParse(InitializationSettings.Instance.GetValue("Autofocus", "SupportApoTome", "false"), out bool supported) && supported;
            if (supportApoTome)
            {
                return true;
            }

            // Without a microscope instance the result is false. With a mounted ApoTome device and
            // the ApoTome processing's camera as cameraId the result is false as well; otherwise
            // the method returns true.
            if (Microscope.Instance == null)
            {
                return false;
            }

            ApoTomeHardware apoTomeHardware = Microscope.Instance.GetDeviceByLocation("ApoTome") as ApoTomeHardware;
            ApoTomeProcessing apoTomeProcessing = Microscope.Instance.GetDeviceByLocation("ApoTomeProcessing") as ApoTomeProcessing;
            if (apoTomeHardware != null && apoTomeProcessing != null && !ComponentId.IsNullOrEmpty(cameraId) &&
                cameraId == ComponentId.FromString(apoTomeProcessing.ActualGenericCamera))
            {
                if (showWarningMessage)
                {
                    MessageBox.Show(Localizer.Instance.GetString("FocusSetup_ReferenceChannelUsesApoTomeCamera", "The selected reference channel uses the ApoTome camera. Autofocus is not possible with ApoTome camera."), "Autofocus", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns if focus surface is determined with Hardware or Software autofocus (simple or relative)
        /// </summary>
        /// <param name="setup">Focus strategy</param>
        /// <returns>True if focus surface is determined with Hardware or Software autofocus</returns>
        public static bool IsFocusSurfaceDeterminedWithAutofocus(this FocusStrategySetup setup)
        {
            // Both parts must hold: support points come from an autofocus, and the strategy
            // actually uses a surface. For example, SupportPointsMode HardwareAutofocus with
            // StrategyMode SoftwareAutofocus gives NoSurface and so returns false.
            return (setup.SupportPointsMode == FocusSurfaceSupportPointsMode.SoftwareAutofocus || setup.SupportPointsMode == FocusSurfaceSupportPointsMode.HardwareAutofocus) && (GetFocusSurfaceMode(setup.StrategyMode) != FocusSurfaceMode.NoSurface);
        }

        /// <summary>
        /// Returns if focus surface is determined with Hardware autofocus (simple or relative)
        /// </summary>
        /// <param name="setup">Focus strategy</param>
        /// <returns>True if focus surface is determined with Hardware autofocus</returns>
        public static bool IsFocusSurfaceDeterminedWithHardwareAutofocus(this FocusStrategySetup setup)
        {
            // This is the hardware-only subset of IsFocusSurfaceDeterminedWithAutofocus, with the
            // same surface requirement.
            return setup.SupportPointsMode == FocusSurfaceSupportPointsMode.HardwareAutofocus && (GetFocusSurfaceMode(setup.StrategyMode) != FocusSurfaceMode.NoSurface);
        }
        #endregion
    }
    #endregion
}
