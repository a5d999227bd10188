namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// The acquisition block context.
    /// </summary>
    public sealed class AcquisitionBlockContext : Context
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionBlockContext"/> class.
        /// </summary>
        public AcquisitionBlockContext()
        {
        }
    }
}
