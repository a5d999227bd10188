/*
 * Defines the enumerations used to describe a camera and its acquisition. These cover the camera
 * kind and the snap, live and continuous acquisition modes, plus a category for camera errors used
 * for statistics or application decisions. CameraType and CameraErrorCategories give every member
 * an explicit number. The three mode enums rely on implicit numbering from zero, so inserting a
 * member shifts the values of all later ones. Members with the same name in different mode enums
 * are separate values and need not share a number.
 */
using System;
using System.ComponentModel;

using Zenlelio.Micro;
using ZDR = System.Windows;
using ZDI = System.Windows.Input;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Type of camera.
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// Physical camera
        /// </summary>
        PhysicalCamera = 0,
        /// <summary>
        /// Emulation camera
        /// </summary>
        EmulationCamera = 1,
        /// <summary>
        /// Test camera
        /// </summary>
        TestCamera = 2,
        /// <summary>
        /// External camera
        /// </summary>
        ExternalCamera = 3,
        /// <summary>
        /// Camera kinds that the camera drivers report (GetCameraType): a camera of a plain driver, a
        /// scientific camera, one camera of a pair, a combined camera.
        /// </summary>
        Normal = 4,
        Scientific = 5,
        SingleCamera = 6,
        Combined = 7,
    }

    /// <summary>
    /// Snap mode.
    /// </summary>
    public enum SnapMode
    {
        /// <summary>
        /// Normal snap
        /// </summary>
        Normal,
        /// <summary>
        /// WYSIWYG snap
        /// </summary>
        WYSIWYG,
        /// <summary>
        /// Average snap
        /// </summary>
        Average,
        /// <summary>
        /// HDR snap
        /// </summary>
        HDR,
        /// <summary>
        /// Graph snap
        /// </summary>
        Graph,
        /// <summary>
        /// Implicitly 5 here, after Normal 0, WYSIWYG 1, Average 2, HDR 3 and Graph 4; Overview and
        /// Test follow as 6 and 7.
        /// </summary>
        BlockScan,
        /// <summary>
        /// Overview mode.
        /// </summary>
        Overview,
        /// <summary>
        /// Test mode
        /// </summary>
        Test,
        /// <summary>
        /// Snap taken from the running live scan (the camera's GetLiveScanImage).
        /// </summary>
        ScanLive,
        /// <summary>
        /// Snap taken the way live frames are (GetLiveSnapImage).
        /// </summary>
        Live,
        /// <summary>
        /// Snap taken by a scanning camera (GetScanImage).
        /// </summary>
        Scan
    }

    /// <summary>
    /// Type of live mode.
    /// </summary>
    public enum LiveMode 
    {
        /// <summary>
        /// Normal Live
        /// </summary>
        Normal,
        /// <summary>
        /// Live without WYSIWYG
        /// </summary>
        NoWYSIWYG,
        /// <summary>
        /// Averaging
        /// </summary>
        Average,
        /// <summary>
        /// External live/grab mode
        /// </summary>
        ExternalLive,
        /// <summary>
        /// External snap mode
        /// </summary>
        ExternalSnap,
        /// <summary>
        /// Also 5 here, after ExternalSnap at 4, whereas ContinuousMode.BlockScan is 3, so
        /// converting between these enums by integer value does not keep meaning.
        /// </summary>
        BlockScan,
        /// <summary>
        /// Live frames streamed by the camera hardware itself (continuous hardware acquisition).
        /// </summary>
        HardwareContinuous
    }

    /// <summary>
    /// Type of continuous mode.
    /// </summary>
    public enum ContinuousMode
    {
        /// <summary>
        /// normal mode
        /// </summary>
        Normal,
        /// <summary>
        /// burst, wrapped
        /// </summary>
        Burst,
        /// <summary>
        /// line scan, wrapped
        /// </summary>
        LineScan,
        /// <summary>
        /// Blockscan, wrapped
        /// </summary>
        BlockScan
    }

}


namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// Category of camera exception. This classification does not impact operator guidance, it is used only for statistics or decision for application.
    /// </summary>
    public enum CameraErrorCategories
    {
        /// <summary>
        /// Unknown error
        /// </summary>
        Unkown = 0,
        /// <summary>
        /// Camera lost connection to desktop PC
        /// </summary>
        CameraDisconnected = 1,
        // Names that callers of another version use
        Fatal = 2,
    }
}
