/*
 * The names of the commands that a camera's tasking engine performs, and the list of those that
 * one camera supports. The position of a command in the list is the Operation of its tasks, so
 * the list only grows and is frozen once the camera has registered its commands.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Commands supported by a camera.
    /// </summary>
    public class CameraCommands
    {
        public const string NullTaskCommandKey = "NullTask";
        public const string GetLiveSnapImageCommandKey = "GetLiveSnapImage";
        public const string GetSnapImageCommandKey = "GetSnapImage";
        public const string InitializeCameraCommandKey = "InitializeCamera";
        public const string ResetCameraCommandKey = "ResetCamera";
        public const string SetParametersCommandKey = "SetParameters";
        public const string SetToDefaultStateCommandKey = "SetToDefaultState";
        public const string ShutdownCameraCommandKey = "ShutdownCamera";
        public const string StartLiveCommandKey = "StartLive";
        public const string ExecuteCallbackCommandKey = "ExecuteCallback";
        public const string PerformContinuousAcquisitionCommandKey = "PerformContinuousAcquisition";
        public const string CalculateExposureTimeCommandKey = "CalculateExposureTime";
        public const string DefineBlackReferenceCommandKey = "DefineBlackReference";
        public const string DefineShadingReferenceCommandKey = "DefineShadingReference";
        public const string GetSensorTemperatureCommandKey = "GetSensorTemperature";
        public const string InitializeSequenceAcquisitionCommandKey = "InitializeSequenceAcquisition";
        public const string StartSequenceAcquisitionCommandKey = "StartSequenceAcquisition";
        public const string FinalizeSequenceAcquisitionCommandKey = "FinalizeSequenceAcquisition";
        public const string SetWhiteBalanceAutomaticCommandKey = "SetWhiteBalanceAutomatic";
        public const string SetWhiteBalanceInteractiveCommandKey = "SetWhiteBalanceInteractive";

        private readonly List<string> commands = new List<string>();

        /// <summary>
        /// Once frozen, no command can be added any more.
        /// </summary>
        public bool IsFrozen { get; set; }

        /// <summary>
        /// Adds a command at the end of the list; a command already in the list keeps its place.
        /// </summary>
        public void AddCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentException("Command name is empty", "command");
            }

            if (this.IsFrozen)
            {
                throw new InvalidOperationException("Commands are frozen: " + command);
            }

            if (!this.commands.Contains(command))
            {
                this.commands.Add(command);
            }
        }

        /// <summary>
        /// The commands in the order they were added (their index is their task operation).
        /// </summary>
        public List<string> GetCommands()
        {
            return this.commands;
        }
    }
}
