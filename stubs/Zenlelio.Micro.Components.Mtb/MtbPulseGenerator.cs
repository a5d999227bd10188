// Stand-in for the service's MTB pulse generator component: the trigger pulse source of a line scan. It keeps the pulse parameters it is sent; the microscope stand-in has no pulse generator, so none is created.
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbPulseGenerator : HardwareComponent
    {
        public MtbPulseGenerator(string componentId, SubHardwareManager manager)
            : base(componentId, manager)
        {
        }

        public override void Uninitialize()
        {
        }

        public override void UpdateParameters(ParameterStatus status)
        {
            foreach (Parameter parameter in Parameters.ToList())
            {
                parameter.Status = status;
            }
        }

        /// <summary>
        /// Keeps the parameters of this component in the request.
        /// </summary>
        public override bool PerformAsync(RequestBase request)
        {
            ResetWaitHandle();
            try
            {
                ApplyParameterCollectionsAsyncRequest applyRequest = request as ApplyParameterCollectionsAsyncRequest;
                ParameterCollectionGroup group = applyRequest != null ? applyRequest.ParameterGroup : request.GetData<ParameterCollectionGroup>();
                ParameterCollection parameters = group == null ? null : group.Find(Zenlelio.Micro.ComponentId.FromString(ComponentId));
                if (parameters != null)
                {
                    foreach (Parameter parameter in parameters.ToList())
                    {
                        (GetParameter(parameter.Name) ?? AddParameter(parameter.Name)).Value = parameter.Value;
                    }

                    UpdateParameters(ParameterStatus.Valid);
                    UpdateClient(request);
                }

                return true;
            }
            finally
            {
                SetWaitHandle();
            }
        }

        public override bool Perform(RequestBase request)
        {
            return PerformAsync(request) && WaitHandle.WaitOne(Timeout);
        }

        public override void FillConfiguration()
        {
        }
    }
}
