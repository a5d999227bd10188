/*
 * Request that applies the parameter group in the original request's payload as an experiment
 * action, waits for the immediate interactions that follow, and then reports the request as Ready.
 * Immediate interaction is switched off for that span so no interaction starts on its own in
 * between.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public class ApplyParameterCollectionsSyncRequest : RequestBase
	{

		internal ApplyParameterCollectionsSyncRequest(ServiceRequest serviceRequest)
			: base(serviceRequest)
		{
		}

        public override bool PerformCore()
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("PerformCore() Begin RequestId {0}", this.RequestId);
            }

            ParameterCollectionGroup parameterGroup = this.OriginalRequest.GetPayload<ParameterCollectionGroup>();
            if (parameterGroup != null)
            {
                // Interaction is re-enabled after the Ready state has been queued, or when an
                // exception interrupts the span.
                InteractionManager.Instance.IsImmediateInteractionEnabled = false;
                try
                {
                    ActionManager.Instance.PerformExperimentAction(parameterGroup, false);
                
                    InteractionManager.Instance.PerformImmediateInteractionActionBlocking(false);

                    ServiceManager.Instance.TakeServiceRequestStateAsync(this, new ServiceRequestState(string.Empty, ServiceRequestStateType.Ready));
                }
                finally
                {
                    InteractionManager.Instance.IsImmediateInteractionEnabled = true;
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("PerformCore() End RequestId {0}", this.RequestId);
            }

            // Also true when the payload was missing, in which case nothing is applied and no
            // state is sent.
            return true;
        }

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ApplyParameterCollectionsSyncRequest));
	}
}
