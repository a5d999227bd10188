/*
 * How an experiment is run: flags that the client sets and the service's experiment controller
 * reads (e.g. Now runs the hardware settings at once, NoEvents sends no state messages,
 * ConfocalSegmentOnly opens the image storage per acquisition block).
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    [Flags]
    public enum ExperimentRunMode : long
    {
            None = 0,
            Acquisition = 1L << 0,
            AlignPhysioSites = 1L << 1,
            ApplyTemporaryPreviewSettings = 1L << 2,
            ConfocalSegmentOnly = 1L << 3,
            Continuous = 1L << 4,
            ContinuousMode = 1L << 5,
            CreateDocument = 1L << 6,
            CreateMultipleMdbFiles = 1L << 7,
            DryRun = 1L << 8,
            Execute = 1L << 9,
            ExperimentValidation = 1L << 10,
            FixedSnap = 1L << 11,
            FromUiAC = 1L << 12,
            HighSpeedRecorderLoop = 1L << 13,
            IntJump = 1L << 14,
            KeepCameraParameters = 1L << 15,
            KeepPositions = 1L << 16,
            Live = 1L << 17,
            Multisave = 1L << 18,
            NoEvents = 1L << 40,
            Now = 1L << 19,
            Optimize = 1L << 20,
            Preview = 1L << 21,
            PreviewMode = 1L << 22,
            ResumeExperimentSeries = 1L << 23,
            Resumed = 1L << 24,
            SegmentedMap = 1L << 25,
            Simulate = 1L << 26,
            SnapExperiment = 1L << 27,
            SpeedUpExperiment = 1L << 28,
            UseAllObjectives = 1L << 29,
            UseHardwareContext = 1L << 30,
            Validate = 1L << 31,
            VariableSnap = 1L << 32
    }
}
