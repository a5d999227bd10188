/*
 * Outcome of a step's Perform: a success flag and an untyped payload, both set by the constructor
 * and changeable afterwards, so a reader casts Result to whatever the step stored there.
 */
namespace Zenlelio.Micro.AcquisitionEngine
{
    public class AcquisitionEntityResult
    {
        private bool success;

        private object result;

        public AcquisitionEntityResult(bool success, object result = null)
        {
            this.Success = success;
            this.Result = result;
        }

        public bool Success
        {
            get
            {
                return this.success;
            }

            set
            {
                this.success = value;
            }
        }

        public object Result
        {
            get
            {
                return this.result;
            }

            set
            {
                this.result = value;
            }
        }
    }
}
