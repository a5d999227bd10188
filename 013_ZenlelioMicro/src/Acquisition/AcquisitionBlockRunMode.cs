/*
 * How an acquisition block is run: flags that the client sets and the acquisition engine reads
 * (e.g. whether the block runs in the hardware context, executes, only simulates, or transfers no
 * images, and how its protocols are made).
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    [Flags]
    public enum AcquisitionBlockRunMode : long
    {
            None = 0,
            Acquisition = 1L << 0,
            Autofocus = 1L << 1,
            ClassicModeWhenLlpFails = 1L << 2,
            CompromiseInFastMode = 1L << 3,
            ConfocalFastTimelapse = 1L << 4,
            CreateLowLevelProtocol = 1L << 5,
            DisableImageTransfer = 1L << 6,
            EventOnPause = 1L << 7,
            Execute = 1L << 8,
            ExecuteProtocolBlockSeparately = 1L << 9,
            FastAcquisition = 1L << 10,
            FastTriggerMode = 1L << 11,
            FixRegionsAndTile = 1L << 12,
            FixTemperature = 1L << 13,
            FixZStack = 1L << 14,
            ForceHighLevelProtocolCreation = 1L << 15,
            ForceLowLevelProtocolCreation = 1L << 16,
            HighLevelProtocolCreation = 1L << 17,
            LaserOn = 1L << 18,
            LowLevelProtocolCreation = 1L << 19,
            Panorama = 1L << 20,
            Pause = 1L << 21,
            PreviewAutoFocus = 1L << 22,
            ProcessingPauseRightAfterStarted = 1L << 23,
            ProtocolMode = 1L << 24,
            Remeasure = 1L << 25,
            SaveMultipleFiles = 1L << 26,
            SendGeneratedHighLevelProtocol = 1L << 27,
            SendGeneratedLowLevelProtocol = 1L << 28,
            SendValidationInformation = 1L << 29,
            Simulate = 1L << 30,
            SingleZStack = 1L << 31,
            SoftwareTriggered = 1L << 32,
            StopAfterHighLevelProtocolCreation = 1L << 33,
            StopAfterLowLevelProtocolCreation = 1L << 34,
            StreamDataToProcessingGraph = 1L << 35,
            UpdateHardwareAfterExecution = 1L << 36,
            UseHardwareContext = 1L << 37,
            ValidateProtocol = 1L << 38
    }
}
