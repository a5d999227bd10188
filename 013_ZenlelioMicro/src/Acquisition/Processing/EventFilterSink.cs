/*
 * Terminal filter that wakes a waiting thread: every item reaching it sets a manual-reset event,
 * which stays set until a caller resets it.
 */
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Processing
{
	/// <summary>Event trigger filter.</summary>
	[PlugIn(typeof(IProcessingFilter))]
	public class EventFilterSink : SinkProcessingFilterBase
	{
		private ManualResetEvent finishedEvent = new ManualResetEvent(false);

		/// <summary>Create event filter.</summary>
		public EventFilterSink(string filterName) : base(filterName)
		{
		}

		/// <summary>Event object to notify calling thread.</summary>
		public ManualResetEvent FinishedEvent
		{
			get
			{
				return finishedEvent;
			}
		}

		/// <summary>Reset event fired.</summary>
		public void ResetFinishedEvent()
		{
			lock (finishedEvent)
			{
				finishedEvent.Reset();
			}
		}

		/// <summary>Fire finished event.</summary>
		protected override void SinkDataItem(IProcessingItem dataItem)
		{
			// Set and ResetFinishedEvent take the same lock, so a completion and a reset never
			// overlap.
			lock (finishedEvent)
			{
				finishedEvent.Set();
			}
		}
	}
}
