/*
 * Request wrapping a HardwareCommand that is routed to the hardware component named by the
 * command's ComponentId. PerformCore runs it synchronously through the component's Perform on the
 * current worker thread, while PerformCommandAsync hands it to the component's PerformAsync. When
 * no component matches, both paths log an error, publish an error state for the request and return
 * false.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public class HardwareCommandRequest : RequestBase
	{
		public HardwareCommandRequest()
		{
		}

		public HardwareCommandRequest(ServiceRequest serviceRequest, HardwareCommand command)
			: base(serviceRequest)
		{
			this.command = command;
		}

		internal HardwareCommandRequest(ServiceRequest serviceRequest)
			: base(serviceRequest)
		{
		}

		public HardwareCommand Command
		{
			get
			{
				// A command passed to the constructor wins; otherwise it is read from request data
				// on every access.
				if (this.command != null)
					return this.command;

				return this.GetData<HardwareCommand>();
			}
		}

		internal object Data { get; set; }

		public override bool PerformCore()
		{
			if (Log.IsDebugEnabled)
			{
				// Command is read here only when debug logging is on; PerformCommandSync reads it
				// in any case.
				Log.DebugFormat("PerformCore() Begin RequestId {0} ({1})", this.RequestId, this.Command.Id);
			}

			// Perform hardware commands blocking within this thread because of single hardware environment and ordered processing commands.
			// (Might implement rules that forbid attaching to this thread resulting in dead locks by wrong workflow.)
			PerformCommandSync();

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("PerformCore() End RequestId {0} ({1})", this.RequestId, this.Command.Id);
			}

			return true;
		}

        internal bool PerformCommandAsync()
        {
			// The id is parsed and searched twice, once to test and once to fetch; both use the
			// same matching, so a hit in the test returns a component in the fetch while the
			// dictionary is unchanged.
			if (HardwareManager.Instance.ContainsHardwareComponent(Command.ComponentId.Id))
			{
				//Here we might implement a queue for each hardware component or create new thread for long lasting commands.
				return (HardwareManager.Instance.HardwareComponentById(Command.ComponentId.Id)).PerformAsync(this);
			}
			UserLog.ErrorFormat("'{0}' is not supported by current hardware", Command.ComponentId.Id);
			ServiceManager.Instance.TakeServiceRequestStateAsync(this, new ServiceRequestState(Command.ComponentId.Id, string.Format("'{0}' is not supported by current hardware", Command.ComponentId)));
        	return false;
        }

		internal bool PerformCommandSync()
		{
			// Same lookup as the async path, but the component runs the command on this thread and
			// its result is returned.
			if (HardwareManager.Instance.ContainsHardwareComponent(Command.ComponentId.Id))
			{
				return (HardwareManager.Instance.HardwareComponentById(Command.ComponentId.Id)).Perform(this);
			}
			UserLog.ErrorFormat("'{0}' is not supported by current hardware", Command.ComponentId);
			ServiceManager.Instance.TakeServiceRequestStateAsync(this, new ServiceRequestState(Command.ComponentId.Id, string.Format("'{0}' is not supported by current hardware", Command.ComponentId)));
			return false;
        }

        private readonly HardwareCommand command;

        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(HardwareCommandRequest));
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareCommandRequest));
    }




}
