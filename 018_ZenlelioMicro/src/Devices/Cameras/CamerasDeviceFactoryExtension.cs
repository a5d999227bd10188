/*
 * Creates Camera devices from component ids as a device factory plug-in. A component whose Primary
 * id is one of a fixed list of camera port names, or starts with CameraUnmounted, gets a new
 * Camera built from that id. Any other id yields null. This extension never prohibits creation.
 */
using System;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// Marks the class as a plug-in for the IDeviceFactoryExtension contract.
    /// </summary>
    [PlugIn(typeof(IDeviceFactoryExtension))]
    public class CamerasDeviceFactoryExtension : IDeviceFactoryExtension
    {
        public bool IsCreationProhibited(ComponentId componentId)
        {
            // Always false: this extension blocks no component, including ones it does not build.
            return false;
        }

        public Device CreateInstance(ComponentId componentId)
        {
            Device device = null;
            // Primary is matched exactly and case-sensitively. An id that differs in case or
            // suffix falls through the switch with device still null.
            switch (componentId.Primary)
            {
                case "MTBCamera_MTBSideportChanger_Cameraport":
                case "MTBCamera_MTBSideportChanger_Left":
                case "MTBCamera_MTBSideportChanger_Left_Straight":
                case "MTBCamera_MTBSideportChanger_Left_Deflected":
                case "MTBCamera_MTBSideportChanger_Right":
                case "MTBCamera_MTBSideportChanger_Right_Straight":
                case "MTBCamera_MTBSideportChanger_Right_Deflected":
                case "MTBCamera_MTBTube_Cameraport":
                case "MTBCamera_MTBTube_Cameraport_Straight":
                case "MTBCamera_MTBTube_Cameraport_Deflected":
                case "MTBCamera_MTBTube_Top":
                case "MTBCamera_MTBTube_Left":
                case "MTBCamera_MTBBaseportChanger_Frontport":
                case "MTBCamera_MTBBaseportChanger_Frontport_Straight":
                case "MTBCamera_MTBBaseportChanger_Frontport_Deflected":
                case "MTBCamera_MTBBaseportChanger_Baseport":
                case "MTBCamera_MTBBaseportChanger_Baseport_Straight":
                case "MTBCamera_MTBBaseportChanger_Baseport_Deflected":
                case "MTBCamera_MTB2TVCamerasChanger_Back":
                case "MTBCamera_MTB2TVCamerasChanger_Left":
                case "MTBCamera_MTB2TVCamerasChanger_Top":
                case "MTBCamera_MTBInfinitySpacePortChanger_Cameraport":
                case "MTBCamera_MTBInfinitySpacePortChanger_Cameraport_Straight":
                case "MTBCamera_MTBInfinitySpacePortChanger_Cameraport_Deflected":
                case "MTBCamera_MTBIntermediateTube_Left":
                case "MTBCamera_MTBIntermediateTube_Left_Straight":
                case "MTBCamera_MTBIntermediateTube_Left_Deflected":
                case "MTBCamera_MTBIntermediateTube_Right":
                case "MTBCamera_MTBIntermediateTube_Right_Straight":
                case "MTBCamera_MTBIntermediateTube_Right_Deflected":
                case "MTBCamera_MTBCSU_Left":
                case "MTBCamera_MTBCSU_Top":
                case "MTBCamera_MTBElnerioSD62":
                case "MTBCamera_MTBCameraPortChanger_Back":
                case "MTBCamera_MTBCameraPortChanger_Front":
                case "MTBCamera_MTBCameraPortChanger_Left":
                case "MTBCamera_MTBCameraPortChanger_External":
                case "MTBCamera_MTBCameraPortChanger_Internal":
                    // All listed port ids share one fall-through group and get the same Camera
                    // type, with componentId passed on unchanged.
                    device = new Camera(componentId);
                    break;
            }

            // Every switch id starts with MTBCamera_, so no id matches both the switch and this
            // prefix check. For example, CameraUnmounted2 matches only here and gets a new Camera.
            if (componentId.Primary.StartsWith("CameraUnmounted") == true)
            {
                device = new Camera(componentId);
                return device;
            }

            // Null when neither the port list nor the CameraUnmounted prefix matched.
            return device;
        }
    }
}
