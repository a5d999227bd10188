/*
 * Maps a detection mode object to the factory that builds its WPF controls and view models.
 * GetFactory asks AssemblyAttributeReflector for the TrackDetectionModeUiFactory subclass whose
 * PlugIn attribute names the mode's runtime type. Supporting a new mode therefore means adding a
 * subclass with that attribute. The WF factory returns fixed controls and view models and handles
 * only CameraFrameSetup grabbers, returning null for any other grabber setup.
 */
using System;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary> Base for factories that can instantiate UI for a given detection mode. </summary>
  public abstract class TrackDetectionModeUiFactory
  {
    public abstract UserControl CreateLightPathControl();

    public abstract UserControl CreateChannelDetailsControl(DataGrabberSetup dataGrabberSetup);

    public abstract UserControl CreateTrackDetailsControl();

    public abstract TrackDetectionModeViewModel CreateTrackDetailsViewModel(TrackSetup setup);

    public abstract DataGrabberViewModel CreateDataGrabberViewModel(DataGrabberSetup dataGrabberSetup);

    [NotNull]
    public static TrackDetectionModeUiFactory GetFactory(TrackDetectionMode detectionMode)
    {
      // The key is detectionMode.GetType(), so a null mode throws from GetType before any lookup
      // happens.
      TrackDetectionModeUiFactory factory = AssemblyAttributeReflector.Instance.InstanceFromPlugInKey<TrackDetectionModeUiFactory>(typeof(TrackDetectionModeUiFactory), detectionMode.GetType());
      // A missing registration becomes a NotImplementedException instead of a null return, which
      // is what lets the method carry NotNull.
      if (factory == null)
      {
        throw new NotImplementedException("No UI Factory found for detection method " + detectionMode);
      }

      return factory;
    }
  }

  /// <summary> This class satisfies the TrackDetectionMode for WF. </summary>
  [PlugIn(typeof(TrackDetectionModeUiFactory), typeof(WfTrackDetectionMode))]
  public class WfTrackDetectionModeUiFactory : TrackDetectionModeUiFactory
  {
    public override UserControl CreateLightPathControl()
    {
      return new WFLightPathControl();
    }

    public override UserControl CreateChannelDetailsControl(DataGrabberSetup dataGrabberSetup)
    {
      // This is an exact type comparison, so a subclass of CameraFrameSetup gets null like any
      // other setup, and a null setup throws from GetType.
      if (dataGrabberSetup.GetType() == typeof(CameraFrameSetup))
      {
        return new CameraChannelSetupControl();
      }
      else
      {
        return null;
      }
    }

    public override UserControl CreateTrackDetailsControl()
    {
      return new WFTrackSetupControl();
    }

    public override TrackDetectionModeViewModel CreateTrackDetailsViewModel(TrackSetup setup)
    {
      return new WfTrackDetectionModeViewModel(setup);
    }

    public override DataGrabberViewModel CreateDataGrabberViewModel(DataGrabberSetup dataGrabberSetup)
    {
      // dataGrabberSetup only picks the type here and is not handed to the new view model.
      if (dataGrabberSetup.GetType() == typeof(CameraFrameSetup))
      {
        return new CameraFrameViewModel();
      }
      else
      {
        return null;
      }
    }
  }
}
