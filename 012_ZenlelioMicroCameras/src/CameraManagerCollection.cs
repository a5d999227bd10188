/*
 * Builds and caches one instance of each type that reflection finds carrying
 * CameraManagerAttribute, served through a lazily created single CameraManagerCollection.
 * GetCameraManagers returns the cached list when one exists. Otherwise it creates the managers,
 * skipping any type that throws or isn't a CameraManager, and then moves the managers with either
 * of two specific names to the end. UpdateCameraManagers drops the cache and rebuilds it, creating
 * new manager instances. The list is held in a static field, so every caller shares the same
 * manager objects.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Cameras
{
  public sealed class CameraManagerCollection
  {
    #region StaticLazyInitialization
    /// <summary>A delegate that creates a new instance of the CameraManagerCollection class.</summary>
    private static Func<CameraManagerCollection> lazyInitDelegate = delegate
    {
      return new CameraManagerCollection();
    };

    /// <summary>The one-time initialization object for the CameraManagerCollection instance.</summary>
    private static readonly Lazy<CameraManagerCollection> lazy =
        new Lazy<CameraManagerCollection>(lazyInitDelegate);

    private CameraManagerCollection()
    {
    }

    /// <summary>Returns the singleton instance of CameraManagerCollection.</summary>
    public static CameraManagerCollection Instance
    {
      get { return lazy.Value; }
    }
    #endregion StaticLazyInitialization

    /// <summary>
    /// Gets the list of installed camera managers from the assemblies that have the CameraManagerAttribute attached to them
    /// </summary>
    /// <returns>List of plug-in camera managers. The Andor camera manager is last in the list.</returns>
    public IEnumerable<CameraManager> GetCameraManagers()
    {
      // After the first build, later calls return the same list object without creating managers
      // again.
      if (managers != null)
      {
        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
        {
          log.DebugFormat("GetCameraManagers - returning existing list of {0} managers",
            managers.Count);
        }

        // managers list already exits, return existing managers list
        return managers;
      }

      managers = new List<CameraManager>();
      CameraManager manager;

      // create all managers (executes their constructor methods)
      foreach (TypeInformation type in
        AssemblyAttributeReflector.Instance.
        GetTypesForAttribute(typeof(CameraManagerAttribute)).Values)
      {
        try
        {
          // A type whose instance isn't a CameraManager gives null and is skipped quietly; a
          // constructor that throws is logged and skipped, so one bad plug-in doesn't stop the
          // others.
          manager = type.CreateInstance() as CameraManager;
          if (manager != null)
          {
            managers.Add(manager);
          }
        }
        catch (Exception e)
        {
          log.ErrorFormat("Creating camera manager list : {0}", e.Message);
        }
      }

      // make sure that the Andor managers are last in the list
      int index = 0;
      // The loop runs once per element, and index stays put after a move so the element that
      // slides into that slot is checked next. Example with [X, B, C], where X matches: X moves to
      // give [B, C, X] and index returns to 0; B and C are then checked and kept, and the loop
      // ends after three passes. Matching managers keep their relative order at the end.
      for (int i = 0; i < managers.Count; i++)
      {
        if ((managers[index].Name == "AndorCam") || (managers[index].Name == "AndorCamEmu"))
        {
          // move the camera manager to the end of the list
          CameraManager manager2 = managers[index];
          // remove from current position
          managers.RemoveAt(index);
          // reinsert at end of list
          managers.Add(manager2);
          // decrement index to avoid skipping list element
          index -= 1;
        }
        index++;
      }

      // return the new list of camera managers
      if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
      {
        log.DebugFormat("GetCameraManagers - returning new list of {0} managers",
          managers.Count);
      }

      return managers;
    }

    /// <summary>
    /// Retrieves list of installed managers from the assemblies that have the CameraManagerAttribute attached to them
    /// </summary>
    /// <returns>List of plug-in camera managers. The Andor camera manager is last in the list.</returns>
    public IEnumerable<CameraManager> UpdateCameraManagers()
    {
      // Clearing the cache makes the next call rebuild the list from newly created instances;
      // references held to the old managers are not updated.
      managers = null;
      return GetCameraManagers();
    }

    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraManagerCollection));
    /// <summary>List of all camera managers (one per available app camera driver)</summary>
    private static List<CameraManager> managers = null; // defer loading until someone needs it
  }
}
