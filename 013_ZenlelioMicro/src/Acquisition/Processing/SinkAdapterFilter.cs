/*
 * Wraps a delegate as an ISinkProcessingFilter, so every item passed to AddProcessingItem goes
 * straight to that delegate on the caller's thread.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
	using Zenlelio.Micro;
	using System;
	using Zenlelio.Micro.Diagnostics;

	/// <summary>Immerhin wird ein ISinkProcessingFilter-Interface geliefert, wenn man nach unten das notwendige Daten bekommt.</summary>
	/// <remarks>Eigentlich aber für einen ganz anderen Zweck gedacht - also der GetOptimumTile-Funktionalität...</remarks>
	internal class SinkAdapterFilter : ISinkProcessingFilter
	{
		/// <summary>
		/// Invoked for every item and not checked for null here, so a null delegate fails at the
		/// first AddProcessingItem call.
		/// </summary>
		private Action<IProcessingItem> deliverDataItemAction;

		public SinkAdapterFilter(Action<IProcessingItem> deliverDataItemAction)
		{
			this.deliverDataItemAction = deliverDataItemAction;
		}

		/// <summary>
		/// Handlers are discarded, so ActionTriggered never reaches a subscriber.
		/// </summary>
		event System.EventHandler<EventArgs> IProcessingFilter.ActionTriggered
		{
			add
			{
			}
			remove
			{
			}
		}

		/// <summary>
		/// Always reports zero wait time, and IsOverLoaded is always false, so this sink never asks
		/// an upstream producer to slow down.
		/// </summary>
		public int ProposedWaitTime
		{
			get { return 0; }
		}

		public bool IsOverLoaded
		{
			get { return false; }
		}

		public void AddProcessingItem(IProcessingItem dataItem)
		{
			this.deliverDataItemAction(dataItem);
		}

		public void LoadFromXml(IXStorage st)
		{
			throw new NotImplementedException();
		}

		public void SaveToXml(IXStorage st)
		{
			throw new NotImplementedException();
		}

		#region "IProcessingFilter members"

		/// <summary>
		/// Some filter or status unrealted identifier, which may be used for control
		/// events and others. Normally it identifies the actual purpose of the filter.
		/// </summary>
		public string Name
		{
			get { return "SinkAdapter"; }
		}

		/// <summary>
		/// Always reports Running, independent of any start or stop call.
		/// </summary>
		public ProcessingFilterState State
		{
			get { return ProcessingFilterState.Running; }
		}

		public bool IsActive
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public void PrepareStart()
		{
			throw new NotImplementedException();
		}

		public void Start()
		{
			throw new NotImplementedException();
		}

		public void PrepareStop()
		{
			throw new NotImplementedException();
		}

		public void Stop(bool cancelPending)
		{
			throw new NotImplementedException();
		}

		public void RequestUpdate(IXStorage storage)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
