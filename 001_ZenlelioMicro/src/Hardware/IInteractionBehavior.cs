/*
 * Contract for interaction rules that examine the current hardware state together with
 * data-grabber parameters at three points: before acquisition, after acquisition and before a
 * single data grab. Validation and action queries each have Start and End calls, and an immediate
 * query takes only the hardware state. Queries return settings, a marker id and an error text
 * through out parameters; marker ids can later be performed or turned back into parameters.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Devices;


namespace Zenlelio.Micro.Hardware
{
	public interface IInteractionBehavior
	{
		HashSet<string> TriggeringComponentIds { get; }

		HashSet<Type> UsedCategories { get; }


		void StartValidation();

		void EndValidation();

		void ValidateBeforeAcquisition(ParameterCollectionGroup currentHardwareState, IList<Tuple<string, ParameterCollection>> dataGrabberParameters);

		void ValidateAfterAcquisition(ParameterCollectionGroup currentHardwareState, IList<Tuple<string, ParameterCollection>> dataGrabberParameters);

		void ValidateBeforeDataGrab(ParameterCollectionGroup currentHardwareState, string dataGrabberName, ParameterCollection dataGrabberParameters);

		void StartGetAction();

		void EndGetAction();

		/// <summary>
		/// The result is a flags value, so ApplySetting and Marker may both be set, giving 6.
		/// </summary>
		InteractionActionType GetBeforeAcquisitionAction(ParameterCollectionGroup currentHardwareState, IList<Tuple<string, ParameterCollection>> dataGrabberParameters, out ParameterCollectionGroup interactionParameters, out string markerId, out string errorDescription);

		InteractionActionType GetAfterAcquisitionAction(ParameterCollectionGroup currentHardwareState, IList<Tuple<string, ParameterCollection>> dataGrabberParameters, out ParameterCollectionGroup interactionParameters, out string markerId, out string errorDescription);
		
		InteractionActionType GetDataGrabAction(ParameterCollectionGroup currentHardwareState, string dataGrabberName, ParameterCollection dataGrabberParameters, out string markerId, out string errorDescription);
        
		InteractionActionType GetImmediateAction(ParameterCollectionGroup currentHardwareState, out ParameterCollectionGroup interactionParameters);
		
		void PerformInteractionMarker(string markerId);

		ParameterCollection GetParametersByInteractionMarker(string markerId);
	}
}
