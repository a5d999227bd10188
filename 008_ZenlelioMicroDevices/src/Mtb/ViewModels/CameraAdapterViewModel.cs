/*
 * Shows a camera adapter on the light path as a passive button. Its header is the configured
 * magnification with an "x" suffix, and its tooltip is the configuration name plus any
 * hardware-setting note. Its non-popup action hands control to LightPathHelper instead of opening
 * a popup. CameraAdapterViewModel holds all of this behaviour, and the many empty subclasses below
 * only pair a DeviceViewModel key with it. A Configuration change on the device raises Header,
 * because the magnification text comes from the configuration.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// This class carries no DeviceViewModel attribute of its own; only the subclasses below are
    /// tagged with keys.
    /// </summary>
    public class CameraAdapterViewModel : LightPathDeviceViewModel
    {
        #region Properties

        /// <summary>
        /// Hides the base Device with a read-only cast to CameraAdapter. There is no setter here,
        /// so the device can only be assigned through the base property.
        /// </summary>
        public new CameraAdapter Device
        {
            get { return (CameraAdapter)base.Device; }
        }

        public override string Header
        {
            get
            {
                var config = Device.Configuration;
                // A null Configuration gives an empty header instead of an exception. Otherwise
                // the magnification is converted by PropertyConverter and "x" is appended.
                return config == null ? string.Empty : PropertyConverter.GetInvariantStringFromDouble(config.Magnification) + "x";
            }
        }

        public override string ToolTip
        {
            // The tooltip is empty when no device is attached. The ": " separator and the
            // hardware-setting text appear only when IsConnectedToHardwareSetting is true;
            // otherwise the name stands alone.
            get { return Device == null || Device.Configuration == null ? string.Empty : Device.Configuration.Name + (IsConnectedToHardwareSetting ? ": " + ConnectedToHardwareSettingToolTip : string.Empty); }
        }

        public double TotalMagnification
        {
            // Both magnification properties read straight from the device on each get. This class
            // raises no change notification for either, so bindings refresh only if a notification
            // comes from elsewhere.
            get { return Device.TotalMagnification; }
        }

        public double TheoreticalTotalMagnification
        {
            get { return Device.TheoreticalTotalMagnification; }
        }

        public override void DoCustomNonPopupLogic()
        {
            // Passes the whole non-popup action to LightPathHelper.RecursiveLightPathSetter,
            // starting from this adapter's device with an empty string and null. No state on this
            // view model changes.
            LightPathHelper.RecursiveLightPathSetter(Device, string.Empty, null);
        }

        #endregion

        #region Implementional stuff

        protected override void InitializeLightPathButtonInformation()
        {
            // Base initialization is not called. The None behaviour, the disabled state in the
            // settings editor, one fixed side-port icon and the headline are all set here, and
            // every subclass below inherits them unchanged.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.None;
            LightPathButtonInformation.IsDisabledInSettingsEditor = true;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightSidePortRight");
            LightPathButtonInformation.PopupHeadline = "CameraAdapter";
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // Header is built from Configuration.Magnification, so a replaced configuration has to
            // raise Header again; the base handling runs first.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                OnPropertyChanged("Header");
            }
        }

        #endregion
    }
    #region Side Port Changer
    /// <summary>
    /// Each empty subclass only pairs one DeviceViewModel key with the shared adapter behaviour.
    /// Supporting another mount position means adding another subclass with its own key; nothing
    /// needs to be overridden.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Cameraport")]
    public class CameraAdapterSideportChangerCameraportViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Left")]
    public class CameraAdapterSideportChangerLeftViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Left_Straight")]
    public class CameraAdapterSideportChangerLeftStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Left_Deflected")]
    public class CameraAdapterSideportChangerLeftDeflectedViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Right")]
    public class CameraAdapterSideportChangerRightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Right_Straight")]
    public class CameraAdapterSideportChangerRightStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBSideportChanger_Right_Deflected")]
    public class CameraAdapterSideportChangerRightDeflectedViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region Tube
    /// <summary>
    /// The tube keys, including straight and deflected variants for the camera port, follow the
    /// same empty-subclass pattern.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBTube_Cameraport")]
    public class CameraAdapterTubeCameraportViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBTube_Cameraport_Straight")]
    public class CameraAdapterTubeCameraportStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBTube_Cameraport_Deflected")]
    public class CameraAdapterTubeCameraportDeflectedViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBTube_Top")]
    public class CameraAdapterTubeTopViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBTube_Left")]
    public class CameraAdapterTubeLeftViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region Baseport Changer
    /// <summary>
    /// Frontport and baseport each come in plain, straight and deflected keys, with one subclass
    /// apiece.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Frontport")]
    public class CameraAdapterBaseportChangerFrontportViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Frontport_Straight")]
    public class CameraAdapterBaseportChangerFrontportStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Frontport_Deflected")]
    public class CameraAdapterBaseportChangerFrontportDeflectedViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Baseport")]
    public class CameraAdapterBaseportChangerBaseportViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Baseport_Straight")]
    public class CameraAdapterBaseportChangerBaseportStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBBaseportChanger_Baseport_Deflected")]
    public class CameraAdapterBaseportChangerBaseportDeflectedViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region 2 TV Cameras Changer
    /// <summary>
    /// Three keys, one for each outlet named in the key: back, left and top.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTB2TVCamerasChanger_Back")]
    public class CameraAdapter2TVCamerasChangerBackViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTB2TVCamerasChanger_Left")]
    public class CameraAdapter2TVCamerasChangerLeftViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTB2TVCamerasChanger_Top")]
    public class CameraAdapter2TVCamerasChangerTopViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region Infinity Space PortChanger
    /// <summary>
    /// Plain, straight and deflected camera-port keys for this changer.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport")]
    public class CameraAdapterInfinitySpacePortChangerCameraportViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport_Straight")]
    public class CameraAdapterInfinitySpacePortChangerCameraportStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport_Deflected")]
    public class CameraAdapterInfinitySpacePortChangerCameraportDeflectedViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region Intermediate Tube
    /// <summary>
    /// Left and right outlets, each with plain, straight and deflected keys.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Left")]
    public class CameraAdapterIntermediateTubeLeftViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Left_Straight")]
    public class CameraAdapterIntermediateTubeLeftStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Left_Deflected")]
    public class CameraAdapterIntermediateTubeLeftDeflectedViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Right")]
    public class CameraAdapterIntermediateTubeRightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Right_Straight")]
    public class CameraAdapterIntermediateTubeRightStraightViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBIntermediateTube_Right_Deflected")]
    public class CameraAdapterIntermediateTubeRightDeflectedViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region CSU
    /// <summary>
    /// Two keys, for the left and top outlets, with no extra behaviour.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBCSU_Left")]
    public class CameraAdapterCSULeftViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBCSU_Top")]
    public class CameraAdapterCSUTopViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region VivaTome
    /// <summary>
    /// The class name and the attribute key use different wording, so searching for one will not
    /// find the other.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBElnerioSD62")]
    public class CameraAdapterVivaTomeViewModel : CameraAdapterViewModel
    { }
    #endregion

    #region Puck compatibility!
    /// <summary>
    /// These four type names lack the ViewModel suffix used elsewhere. Otherwise they are the same
    /// empty subclasses, keyed under MTBNone.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBNone_Left")]
    public class CameraAdapterNoneLeft : CameraAdapterViewModel { }
    [DeviceViewModel("MTBCameraAdapter_MTBNone_Right")]
    public class CameraAdapterNoneRight : CameraAdapterViewModel { }
    [DeviceViewModel("MTBCameraAdapter_MTBNone_Baseport")]
    public class CameraAdapterNoneBaseport : CameraAdapterViewModel { }
    [DeviceViewModel("MTBCameraAdapter_MTBNone_Frontport")]
    public class CameraAdapterNoneFrontport : CameraAdapterViewModel { }
    #endregion

    #region CameraPortChanger
    /// <summary>
    /// Five keys (back, front, left, external and internal) all share the base adapter behaviour,
    /// and none of them overrides anything.
    /// </summary>
    [DeviceViewModel("MTBCameraAdapter_MTBCameraPortChanger_Back")]
    public class CameraAdapterCameraPortChangerBackViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBCameraPortChanger_Front")]
    public class CameraAdapterCameraPortChangerFrontViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBCameraPortChanger_Left")]
    public class CameraAdapterCameraPortChangerLeftViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBCameraPortChanger_External")]
    public class CameraAdapterCameraPortChangerExternalViewModel : CameraAdapterViewModel
    { }
    [DeviceViewModel("MTBCameraAdapter_MTBCameraPortChanger_Internal")]
    public class CameraAdapterCameraPortChangerInternalViewModel : CameraAdapterViewModel
    { }
    #endregion
}
