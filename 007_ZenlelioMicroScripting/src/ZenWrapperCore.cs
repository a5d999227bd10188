/*
 * Acts as the scripting entry point: one process-wide instance hands out the application,
 * acquisition, processing and device wrappers. Each wrapper is built on first access and then
 * reused for the life of that instance, so scripts may read the properties in any order.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Helper;
using CyriTix;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Scripting.Enumerations;
using ZenApplication = Zenlelio.Micro.Scripting.Core.ZenApplication;

namespace Zenlelio.Micro.Scripting
{
  [ComVisible(false)]
  public class ZenWrapperCore
  {
    /// <summary>
    /// Backing field for Instance. It is static, so all callers going through Instance share one
    /// wrapper and its children.
    /// </summary>
    static private ZenWrapperCore instance;

    #region Constructors + Destructors

    /// <summary>   Initializes a new instance of the ZenWrapperCore class.   </summary>
    public ZenWrapperCore()
    {
    }

    /// <summary>   Finalizes an instance of the ZenWrapperCore class.   </summary>
    ~ZenWrapperCore()
    {
    }

    #endregion


    #region Public Properties

    /// <summary>
    ///   Gets the instance.
    /// </summary>
    /// 
    /// <value>
    ///   The instance.
    /// </value>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ZenWrapperCore Instance
    {
      get
      {
        // Created on first read. The public constructor still allows separate instances, each of
        // which builds its own children.
        if (instance == null)
          instance = new ZenWrapperCore();

        return instance;
      }
    }


    /// <summary>
    ///   Gets the application.
    /// </summary>
    /// 
    /// <value>   The single application. </value>
    public ZenApplication Application
    {
      get
      {
        // Same lazy pattern as the other properties: created once, then the same object is
        // returned on every read.
        if (application == null)
          application = new ZenApplication();
        return application;
      }
    }

    /// <summary>
    ///   Gets the acquisition wrapper.
    /// </summary>
    /// 
    /// <value>   The acquisition wrapper. </value>
    public ZenAcquisitionCore Acquisition
    {
      get
      {
        // ZenExperiment reaches Acquisition.Experiments through Instance, so this cached object is
        // where scripts and experiments meet.
        if (acquisition == null)
          acquisition = new ZenAcquisitionCore();
        return acquisition;
      }
    }

    /// <summary>
    ///   Gets the processing.
    /// </summary>
    /// 
    /// <value>
    ///   The processing.
    /// </value>
    public ZenProcessing Processing
    {
      get
      {
        if (processing == null)
          processing = new ZenProcessing();
        return processing;
      }
    }

    /// <summary>
    ///   Gets the microscope.
    /// </summary>
    /// 
    /// <value>
    ///   The microscope.
    /// </value>
    public ZenDevicesCore Devices
    {
      get
      {
        if (devices == null)
          devices = new ZenDevicesCore();

        return devices;
      }
    }
    #endregion

    #region Private Fields

    private ZenProcessing processing;
    private ZenApplication application;
    private ZenAcquisitionCore acquisition;
    private ZenDevicesCore devices;
    #endregion
  }
}
