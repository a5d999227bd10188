/*
 * Holds the time-lapse setup of an acquisition block and converts the loaded interval and duration
 * into seconds, or into a cycle count when the duration is given in cycles. Loading from XML runs
 * both conversions. InitializeAfterLoading runs next for an activated setup: it looks up the
 * before and after hardware settings by name and writes the cycle count into every detector
 * parameter collection as SequenceCount. Loading must therefore come before initialization.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  [DimensionSetup("TimeSeriesSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.T)]
  public class TimeSeriesData : TimeSeriesSetup, IAdditionalSetupInformation
  {
    public TimeSeriesData()
    {
      BeforeHardwareSettingName = string.Empty;
      AfterHardwareSettingName = string.Empty;
    }

    #region Setup properties

    /// <summary>
    /// Filled by SetIntervalInSeconds on load; for example, Interval 2 with MINUTE gives 120.
    /// </summary>
    public double IntervalInSeconds { get; internal set; }

    public double DurationInSeconds { get; private set; }

    /// <summary>
    /// Stays -1 unless the duration unit is CYCLE, where it holds Duration truncated to an integer.
    /// </summary>
    public int Cycles { get; private set; }

    public ParameterCollectionGroup BeforeSetting { get; internal set; }

    public ParameterCollectionGroup AfterSetting { get; internal set; }

    public bool IsReallyExecuted { get; private set; }

    public bool IsReallyImageAcquired { get; private set; }

    #endregion

    #region IAdditionalSettupInformation




    /// <summary>
    /// Recalculate all information owned by acquisition engine
    /// </summary>
    public void RecalculateFlags()
    {
      // Execution follows activation, while this dimension never counts as acquiring images
      // itself.
      IsReallyExecuted = IsActivated;
      IsReallyImageAcquired = false;
    }


    /// <summary>
    /// Allows acquisition engine to take over responsibility for setup
    /// </summary>
    public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
    {
      if (IsActivated)
      {
        // Both settings are resolved only when activated; otherwise they keep their previous
        // values, which are null on a new instance.
        BeforeSetting = pool.GetParameterCollectionsByName(BeforeHardwareSettingName);
        AfterSetting = pool.GetParameterCollectionsByName(AfterHardwareSettingName);

        if(block != null)
        {
          // Every detector group gets SequenceCount equal to Cycles, adding the parameter when it
          // is absent and updating it otherwise, so a duration in time units passes -1.
          foreach (var param in block.AcquisitionModeData().DetectorsParameterGroup)
          {
            var pSeq = param.Find("SequenceCount");
            if (pSeq == null)
            {
              param.Add(new Parameter("SequenceCount", Cycles));
            }
            else pSeq.SetValue(Cycles);
          }
        }
      }
    }



    /// <summary>
    /// Generates hardware setting consisting of all parameters to be set at start of sequence
    /// </summary>
    public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
    {
      return null;
    }

    /// <summary>
    /// Generates hardware setting consisting of all parameters to be set at end of sequence
    /// </summary>
    public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
    {
      return null;
    }



    #endregion

    #region IXPersistable

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // The conversions must run after the base load so that Interval, Duration and their units
      // hold the stored values.
      SetIntervalInSeconds();
      SetDurationInSeconds();
    }

    #endregion

    #region private methods

    void SetIntervalInSeconds()
    {
        // A unit not listed here leaves IntervalInSeconds unchanged.
        switch (IntervalUnit)
        {
          case TimeUnit.ms: IntervalInSeconds = TimeSeriesSetup.TimeSpanFromMilliseconds(Interval).TotalSeconds; break;
          case TimeUnit.s: IntervalInSeconds = Interval; break;
          case TimeUnit.min: IntervalInSeconds = TimeSpan.FromMinutes(Interval).TotalSeconds; break;
          case TimeUnit.h: IntervalInSeconds = TimeSpan.FromHours(Interval).TotalSeconds; break;
          case TimeUnit.days: IntervalInSeconds = TimeSpan.FromDays(Interval).TotalSeconds; break;
        }
    }

    void SetDurationInSeconds()
    {
      // Reset first so that only the CYCLE branch yields a count; for example, Duration 3 in HOUR
      // gives 10800 seconds and Cycles -1.
      Cycles = -1;

      switch (DurationUnit)
      {
        case TimeUnitExtended.ms: DurationInSeconds = TimeSpan.FromMilliseconds(Duration).TotalSeconds; break;
        case TimeUnitExtended.s: DurationInSeconds = Duration; break;
        case TimeUnitExtended.min: DurationInSeconds = TimeSpan.FromMinutes(Duration).TotalSeconds; break;
        case TimeUnitExtended.h: DurationInSeconds = TimeSpan.FromHours(Duration).TotalSeconds; break;
        case TimeUnitExtended.days: DurationInSeconds = TimeSpan.FromDays(Duration).TotalSeconds; break;
        case TimeUnitExtended.Cycles:
          // In cycle mode the seconds value is -1 and the cast truncates, so a Duration of 25 or
          // 25.7 both give 25 cycles.
          DurationInSeconds = - 1;
          Cycles = (int)Duration;
          break;
      }
    }

    #endregion
  }
}
