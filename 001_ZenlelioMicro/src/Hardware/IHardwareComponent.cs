/*
 * Common contract for hardware and virtual components. It covers named parameters with reference
 * snapshots, synchronous and asynchronous request execution, a wait handle and a liveness
 * timestamp for tracking progress, locking, and change notification. Components form a tree
 * through ParentComponent and expose their interaction and action rules.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Zenlelio.Micro.Devices;


namespace Zenlelio.Micro.Hardware
{
	/// <summary>
	/// The common interface for all hardware (and virtual) components of the framework.
	/// </summary>
	public interface IHardwareComponent
	{
		#region Events
		event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Separate from PropertyChanged, so listeners can subscribe to one without the other.
		/// </summary>
		event PropertyChangedEventHandler PropertyChangedValidState;

        #endregion

        /// <summary>
        /// These let callers check for listeners on either event, because an interface event's
        /// delegate list cannot be read from outside.
        /// </summary>
        bool HasPropertyChangedSubscriber { get; }

        bool HasPropertyChangedValidStateSubscriber { get; }

        #region Wait handles
        /// <summary>
        /// A ManualResetEvent stays signalled after a set until it is reset, so every waiter is
        /// released, not just one.
        /// </summary>
        ManualResetEvent WaitHandle { get; }
		#endregion

        #region Properties

        string ComponentId { get; }

		int Timeout { get; set; }

		bool IsSilent { get; set; }

        SubHardwareManager Manager { get; }

		DeviceConfiguration Configuration { get; }

        DateTime LastAliveTimestamp { get; }

		bool IsControllable { get; }

		string IsNotControllableReason { get; }

		bool IsVisibleToClient { get; }

		ParameterCollection Parameters { get; }

		ZENLicenseID LicenseId { get; }

		ZENProductID ProductID { get; }

		ParameterCollection ReferenceParameters { get; }

		bool IsPendingParameterClientUpdateDuringExperimentEnabled { get; set; }

		IHardwareComponent ParentComponent { get; set; }

		IInteractionBehavior InteractionBehavior { get; }

		IActionBehavior ActionBehavior { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the hardware component.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Initializes children (these might require initialized parent).
        /// </summary>
        void InitializeFinal();

        /// <summary>
        /// Uninitializes the hardware component.
        /// This is the opposite of "IHardwareComponentConnector.Initialize".
        /// In non-virtual components the IUninitialize interface will be called first.
        /// </summary>
        void Uninitialize();


		void UninitializeNotification();


        /// <summary>
        /// Parameters are added, removed and looked up by name through these three calls.
        /// </summary>
        Parameter AddParameter(string name);

        void RemoveParameter(string name);

        Parameter GetParameter(string name);

        void UpdateParameters(ParameterStatus status);

		/// <summary>
		/// Asynchronous execution takes either a RequestBase or the request as an XML string.
		/// </summary>
		bool PerformAsync(RequestBase request);

		bool PerformAsync(string xml);
        
        bool Perform(RequestBase request);

        void Cleanup(RequestBase request);

        void PerformBackground();


		void FillConfiguration();

		bool Lock();

		bool Unlock();

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        string ToString();

		void AddHardwareState(ParameterCollectionGroup parameterCollections);

		void AddConfiguration(IXStorage parent);

		void StoreCurrentParametersAsReferenceParameters();

		void UpdateClient(RequestBase request);

		void NeutralizeWaitHandle();

		void ResetWaitHandle();

        void SetWaitHandle();

        void SetWaitHandleForced();

        void SetLastAliveTime();

        void SetLastAliveTime(string[] parameters);
		
		void OnPropertyChanged(string parameterName);

        void OnPropertyChangedValidState(string parameterName);

        #endregion
    }
}
