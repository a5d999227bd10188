/*
 * Request that carries a group of parameter collections and hands itself to the action manager's
 * immediate action path when performed. The group comes from the constructor or setter when one
 * was given, otherwise from the request data.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public class ApplyParameterCollectionsAsyncRequest : RequestBase
	{
		public ApplyParameterCollectionsAsyncRequest()
		{
		}

		public ApplyParameterCollectionsAsyncRequest(ParameterCollectionGroup parameterGroup)
		{
			this.parameterGroup = parameterGroup;
		}

		internal ApplyParameterCollectionsAsyncRequest(ServiceRequest serviceRequest)
			: base(serviceRequest)
		{
		}

		internal ApplyParameterCollectionsAsyncRequest(ServiceRequest serviceRequest, ParameterCollectionGroup parameterGroup)
			: base(serviceRequest)
			{
				this.parameterGroup = parameterGroup;
			}

		public ParameterCollectionGroup ParameterGroup
		{
			get
			{
				// An explicitly set group takes precedence; otherwise the request data is read,
				// and the result is not stored, so every access reads it again.
				if (parameterGroup != null)
					return this.parameterGroup;

				return this.GetData<ParameterCollectionGroup>();
			}
			set { this.parameterGroup = value; }
		}

		public override bool PerformCore()
		{
			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("PerformCore() Begin RequestId {0}", this.RequestId);
			}

			// The action manager's result becomes this request's result unchanged.
			bool result = ActionManager.Instance.PerformImmediateAction(this);

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("PerformCore() End RequestId {0}", this.RequestId);
			}

			return result;
		}

		private ParameterCollectionGroup parameterGroup;

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ApplyParameterCollectionsAsyncRequest));
	}
}
