using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Interface definition needed to create a logger starting from a Type
    /// </summary>
    public interface ICreateLoggerService : IService
    {
        /// <summary>
        /// Gets the log4net logger from a given type
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The log4net logger</returns>
        ILog2 GetLogger(System.Type type);
    }
}
