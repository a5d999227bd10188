#region Using Directives

using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Zenlelio.Micro.Interfaces;

#endregion

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Assembly wide logging factory
    /// </summary>
    public class CreateNullLoggerService: ICreateILoggerService
    {
        /// <summary>
        /// Create logger instance for a given type
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Logger</returns>
        public ILogger GetLogger(Type type)
        {
            // Every type gets the same logger, which discards all entries.
            return NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILoggerFactory GetLoggerFactory()
        {
            // No factory is provided; callers get null and must not use it.
            return null;
        }
    }
}
