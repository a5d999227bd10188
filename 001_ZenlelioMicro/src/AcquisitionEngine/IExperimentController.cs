/*
 * Contract for a controller that runs experiments, exposing whether it is initialized and whether
 * an experiment is running, paused or stopping. Every experiment call takes an ExperimentRequest;
 * stop, pause and resume also record whether the user asked, and stopping comes in a synchronous
 * and an asynchronous form. Listeners learn of a new active experiment through
 * ActiveExperimentChanged.
 */
using Zenlelio.Micro.Hardware;

using System;

namespace Zenlelio.Micro.AcquisitionEngine
{
	public interface IExperimentController
	{
		event EventHandler<ExperimentChangedEventArgs> ActiveExperimentChanged;

		string Name { get; }

		bool IsExperimentRunning { get; }

		bool IsExperimentPaused { get; }

		bool IsExperimentStopping { get; }

		bool IsInitialized { get; }

		void Initialize();

		void InitializeHardware();

		void Uninitialize();

		void StartExperiment(ExperimentRequest request);

		void UpdateExperiment(ExperimentRequest request);

		void StopExperiment(ExperimentRequest request, bool requestedByUser);

		void StopExperimentAsync(ExperimentRequest request, bool requestedByUser);

		void PauseExperiment(ExperimentRequest request, bool requestedByUser);

		void ResumeExperiment(ExperimentRequest request, bool requestedByUser);

		void JumpExperimentBlock(ExperimentRequest request, int blockIndex, bool writeEventMarker);

		void PerformRequest(RequestBase request);
	}
}
