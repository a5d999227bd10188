/*
 * Holds a fixed catalogue of calibration targets as public static instances. Each target carries a
 * stage position, a diameter, a preferred magnification, intensity guesses per camera and a focus
 * guess. The first nine instances use negative X coordinates and focus values from 3600 to 3940.
 * The Imager-suffixed set uses positive coordinates and one shared focus of 20348. Properties have
 * internal setters, so values come only from the object initializers within this assembly. The two
 * lists at the end collect the 500 and 1000 diameter targets of each set in matching order.
 */
using System.Collections.Generic;
#region using directives

using System.Windows;

#endregion using directives

namespace Zenlelio.Micro.Acquisition.Wizards
  {
  public class CalibrationPoint
    {
    public Vector Position { get; internal set; }
    /// <summary>
    /// Only the two 100 diameter targets of each set assign this; every other instance keeps the
    /// default zero vector.
    /// </summary>
    public Vector Preview { get; internal set; }
    public double Diameter { get; internal set; }
    /// <summary>
    /// Values used below are 2.5, 5.0 or 10.0; smaller targets get the higher values, and the
    /// Point500M25 variants revisit a 500 target at 2.5.
    /// </summary>
    public double PreferedMagnification { get; internal set; }
    public double AssumedIntensityHitachi { get; internal set; }
    /// <summary>
    /// No value is given for the 100 and 50 diameter targets or for Point500M2Imager, so it reads
    /// zero there.
    /// </summary>
    public double AssumedIntensityHamamatsu { get; internal set; }
    /// <summary>
    /// No initializer in this catalogue assigns it, so it reads zero on every instance.
    /// </summary>
    public double AssumedIntensityIcc { get; internal set; }
    public double AssumedFocus { get; internal set; }

    /// <summary>
    /// Each field is built once, when the class is first used. Point500M and Point500M25 share one
    /// position and differ only in PreferedMagnification, so the same target can be approached at
    /// two magnifications.
    /// </summary>
    public static CalibrationPoint Point1000M = new CalibrationPoint { Position = new Vector(-23800.0, 20000.0), Diameter = 1000.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point1000M2 = new CalibrationPoint { Position = new Vector(-49830, 5224.0), Diameter = 1000.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point500M = new CalibrationPoint { Position = new Vector(-34330, 20210), Diameter = 500.0, PreferedMagnification = 5.0, AssumedIntensityHitachi = 12.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 3800.0 };
    public static CalibrationPoint Point500M25 = new CalibrationPoint { Position = new Vector(-34330, 20210), Diameter = 500.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 12.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 3800.0 };
    public static CalibrationPoint Point500M2 = new CalibrationPoint { Position = new Vector(-39330, 5224), Diameter = 500.0, PreferedMagnification = 5.0, AssumedIntensityHitachi = 12.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point100M = new CalibrationPoint { Position = new Vector(-39330, 20210), Preview = new Vector(1279, 1156), Diameter = 100.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point100M2 = new CalibrationPoint { Position = new Vector(-34330, 5224), Preview = new Vector(1421, 732), Diameter = 100.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point50M = new CalibrationPoint { Position = new Vector(-49830, 20210), Diameter = 50.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 3600.0 };
    public static CalibrationPoint Point50M2 = new CalibrationPoint { Position = new Vector(-23800.0, 5224), Diameter = 50.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 3940.0 };

    /// <summary>
    /// Imager counterparts keep the diameters and magnifications of the set above. They differ in
    /// their positive coordinates, the shared focus of 20348 and an intensity guess of 14 for the
    /// 500 targets instead of 12.
    /// </summary>
    public static CalibrationPoint Point1000MImager = new CalibrationPoint { Position = new Vector(59510.0, 48352.0), Diameter = 1000.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point1000M2Imager = new CalibrationPoint { Position = new Vector(33550.0, 33352.0), Diameter = 1000.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point500MImager = new CalibrationPoint { Position = new Vector(49036.0, 48352.0), Diameter = 500.0, PreferedMagnification = 5.0, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point500M25Imager = new CalibrationPoint { Position = new Vector(49036.0, 48352.0), Diameter = 500.0, PreferedMagnification = 2.5, AssumedIntensityHitachi = 14.0, AssumedIntensityHamamatsu = 0.8, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point500M2Imager = new CalibrationPoint { Position = new Vector(44040.0, 33352.0), Diameter = 500.0, PreferedMagnification = 5.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point100MImager = new CalibrationPoint { Position = new Vector(44040.0, 48352.0), Preview = new Vector(1279.0, 1156.0), Diameter = 100.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point100M2Imager = new CalibrationPoint { Position = new Vector(49036.0, 33352.0), Preview = new Vector(1421.0, 732.0), Diameter = 100.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point50MImager = new CalibrationPoint { Position = new Vector(33550.0, 48352.0), Diameter = 50.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 20348.0 };
    public static CalibrationPoint Point50M2Imager = new CalibrationPoint { Position = new Vector(59541.0, 33352.0), Diameter = 50.0, PreferedMagnification = 10.0, AssumedIntensityHitachi = 14.0, AssumedFocus = 20348.0 };

    /// <summary>
    /// The List of all ICSs on the slide
    /// </summary>
    public static List<CalibrationPoint> SlidePoints = new List<CalibrationPoint>{ Point500M, Point500M25, Point500M2, Point1000M2, Point1000M};
    /// <summary>
    /// Matches SlidePoints entry for entry (500, 500 at 2.5, second 500, second 1000, 1000), so one
    /// index names the same kind of target in both lists. The 100 and 50 targets are in neither
    /// list and are reached only through their own fields.
    /// </summary>
    public static List<CalibrationPoint> ImagerSlidePoints = new List<CalibrationPoint> { Point500MImager, Point500M25Imager, Point500M2Imager, Point1000M2Imager, Point1000MImager };
    }
  }
