/*
 * Starts and stops recording, reports status with an event, takes recorded actions, and accepts a
 * write-only script editor.
 */
using System;

namespace Zenlelio.Micro.Interfaces
{
    public interface IRecorderService : IService
    {
        event EventHandler RecordingStatusChanged;
        void StartRecording();
        void StopRecording();
        bool IsRecording { get; }
		void RecordAction(RecordedAction action);
        IScriptEditor Editor { set; }
    }
}
