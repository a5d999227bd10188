/*
 * Declares one empty view-model class for each camera mounting position on the stand. Each class
 * ties a device key string to CameraViewModel through the DeviceViewModel attribute. None of the
 * classes adds fields, properties or logic, so every position behaves exactly as the base
 * CameraViewModel does and differs only in its key and type. Most keys are built as MTBCamera_,
 * then the device the camera sits on, then the port, optionally followed by _Straight or
 * _Deflected as a variant of that port. The classes share no state and need no call order, and
 * each can be constructed on its own with no arguments.
 */
namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
    using Zenlelio.Micro.Reflection;

    #region Side Port

    /// <summary>
    /// The string given to DeviceViewModel, not the class name, binds this type to a position.
    /// Renaming the class keeps that binding, while editing the string moves it, so a new position
    /// needs a new class carrying its own key.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBSideportChanger_Cameraport")]
    public class CameraSideportChangerCameraportViewModel
        :
        CameraViewModel
    {
        /// <summary>
        /// The empty public constructor takes nothing and adds nothing to the base CameraViewModel
        /// constructor, so the type can be created without any setup data; the same holds for every
        /// class below.
        /// </summary>
        public CameraSideportChangerCameraportViewModel()
        { }
    }

    /// <summary>
    /// Each side of the sideport changer comes as three keys: the bare side plus _Straight and
    /// _Deflected forms, each with its own class rather than one class taking a parameter.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBSideportChanger_Left")]
    public class CameraSideportChangerLeftViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerLeftViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBSideportChanger_Left_Straight")]
    public class CameraSideportChangerLeftStraightViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerLeftStraightViewModel()
        { }
    }

    /// <summary>
    /// A _Deflected key differs from its _Straight sibling only by the suffix, and both classes
    /// inherit everything from CameraViewModel, so their behaviour is identical apart from the key.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBSideportChanger_Left_Deflected")]
    public class CameraSideportChangerLeftDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerLeftDeflectedViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBSideportChanger_Right")]
    public class CameraSideportChangerRightViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerRightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBSideportChanger_Right_Straight")]
    public class CameraSideportChangerRightStraightViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerRightStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBSideportChanger_Right_Deflected")]
    public class CameraSideportChangerRightDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraSideportChangerRightDeflectedViewModel()
        { }
    }

    #endregion Side Port

    #region Tube

    /// <summary>
    /// Only the tube's Cameraport has _Straight and _Deflected variants; Top and Left exist as bare
    /// keys alone, so those positions have one view model each.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBTube_Cameraport")]
    public class CameraTubeCameraportViewModel
        :
        CameraViewModel
    {
        public CameraTubeCameraportViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBTube_Cameraport_Straight")]
    public class CameraTubeCameraportStraightViewModel
        :
        CameraViewModel
    {
        public CameraTubeCameraportStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBTube_Cameraport_Deflected")]
    public class CameraTubeCameraportDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraTubeCameraportDeflectedViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBTube_Top")]
    public class CameraTubeTopViewModel
        :
        CameraViewModel
    {
        public CameraTubeTopViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBTube_Left")]
    public class CameraTubeLeftViewModel
        :
        CameraViewModel
    {
        public CameraTubeLeftViewModel()
        { }
    }

    #endregion Tube

    #region Baseport

    /// <summary>
    /// The baseport changer has two ports, Frontport and Baseport, each in bare, _Straight and
    /// _Deflected form, giving six keys.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Frontport")]
    public class CameraBaseportChangerFrontportViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerFrontportViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Frontport_Straight")]
    public class CameraBaseportChangerFrontportStraightViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerFrontportStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Frontport_Deflected")]
    public class CameraBaseportChangerFrontportDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerFrontportDeflectedViewModel()
        { }
    }

    /// <summary>
    /// Here the device part is MTBBaseportChanger and the trailing Baseport is the port name, so
    /// the word appears twice in the key.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Baseport")]
    public class CameraBaseportChangerBaseportViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerBaseportViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Baseport_Straight")]
    public class CameraBaseportChangerBaseportStraightViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerBaseportStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBBaseportChanger_Baseport_Deflected")]
    public class CameraBaseportChangerBaseportDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraBaseportChangerBaseportDeflectedViewModel()
        { }
    }

    #endregion Baseport

    #region 2TV cameras changer

    /// <summary>
    /// These keys carry only a direction, Back, Left or Top, with no _Straight or _Deflected
    /// variants.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTB2TVCamerasChanger_Back")]
    public class Camera2TVCamerasChangerBackViewModel
        :
        CameraViewModel
    {
        public Camera2TVCamerasChangerBackViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTB2TVCamerasChanger_Left")]
    public class Camera2TVCamerasChangerLeftViewModel
        :
        CameraViewModel
    {
        public Camera2TVCamerasChangerLeftViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTB2TVCamerasChanger_Top")]
    public class Camera2TVCamerasChangerTopViewModel
        :
        CameraViewModel
    {
        public Camera2TVCamerasChangerTopViewModel()
        { }
    }

    #endregion 2TV cameras changer

    #region Infinity Space Port

    /// <summary>
    /// The Infinity Space Port changer exposes a single Cameraport, in bare, _Straight and
    /// _Deflected form.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBInfinitySpacePortChanger_Cameraport")]
    public class CameraInfinitySpacePortChangerCameraportViewModel
        :
        CameraViewModel
    {
        public CameraInfinitySpacePortChangerCameraportViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBInfinitySpacePortChanger_Cameraport_Straight")]
    public class CameraInfinitySpacePortChangerCameraportStraightViewModel
        :
        CameraViewModel
    {
        public CameraInfinitySpacePortChangerCameraportStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBInfinitySpacePortChanger_Cameraport_Deflected")]
    public class CameraInfinitySpacePortChangerCameraportDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraInfinitySpacePortChangerCameraportDeflectedViewModel()
        { }
    }

    #endregion Infinity Space Port

    #region Intermediaty tube

    /// <summary>
    /// The intermediate tube repeats the sideport changer's layout, Left and Right, each in bare,
    /// _Straight and _Deflected form, under its own device part MTBIntermediateTube.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Left")]
    public class CameraIntermediateTubeLeftViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeLeftViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Left_Straight")]
    public class CameraIntermediateTubeLeftStraightViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeLeftStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Left_Deflected")]
    public class CameraIntermediateTubeLeftDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeLeftDeflectedViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Right")]
    public class CameraIntermediateTubeRightViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeRightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Right_Straight")]
    public class CameraIntermediateTubeRightStraightViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeRightStraightViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBIntermediateTube_Right_Deflected")]
    public class CameraIntermediateTubeRightDeflectedViewModel
        :
        CameraViewModel
    {
        public CameraIntermediateTubeRightDeflectedViewModel()
        { }
    }

    #endregion Intermediate tube

    #region Confocal

    /// <summary>
    /// The CSU positions are Left and Top only, without _Straight or _Deflected variants.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBCSU_Left")]
    public class CameraCSULeftViewModel
        :
        CameraViewModel
    {
        public CameraCSULeftViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBCSU_Top")]
    public class CameraCSUTopViewModel
        :
        CameraViewModel
    {
        public CameraCSUTopViewModel()
        { }
    }

    #endregion Confocal

    #region Viva Tome

    /// <summary>
    /// Unlike every other key here, this one ends right after the device part, MTBElnerioSD62, with
    /// no port suffix. The class name does not repeat that device part, so searching for the key by
    /// class name will not find it.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBElnerioSD62")]
    public class CameraVivaTomeViewModel
        :
        CameraViewModel
    {
        public CameraVivaTomeViewModel()
        { }
    }

    #endregion Viva Tome

    #region Dual Camera

    /// <summary>
    /// The camera port changer has five positions, Back, Front, Left, External and Internal, all as
    /// bare keys; none of them carries a _Straight or _Deflected variant.
    /// </summary>
    [DeviceViewModel("MTBCamera_MTBCameraPortChanger_Back")]
    public class CameraCameraPortChangerBackViewModel
        :
        CameraViewModel
    {
        public CameraCameraPortChangerBackViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBCameraPortChanger_Front")]
    public class CameraCameraPortChangerFrontViewModel
        :
        CameraViewModel
    {
        public CameraCameraPortChangerFrontViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBCameraPortChanger_Left")]
    public class CameraCameraPortChangerLeftViewModel
        :
        CameraViewModel
    {
        public CameraCameraPortChangerLeftViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBCameraPortChanger_External")]
    public class CameraCameraPortChangerExternalViewModel
        :
        CameraViewModel
    {
        public CameraCameraPortChangerExternalViewModel()
        { }
    }

    [DeviceViewModel("MTBCamera_MTBCameraPortChanger_Internal")]
    public class CameraCameraPortChangerInternalViewModel
        :
        CameraViewModel
    {
        public CameraCameraPortChangerInternalViewModel()
        { }
    }

    #endregion Dual Camera
}
