using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Hands out loggers categorized by type, plus the underlying factory.
/// </summary>
public interface ICreateILoggerService : IService
{
	/// <summary>
	/// Get an ILogger instance using a Type category for a named logger.
	/// </summary>
	/// <param name="type">The type</param>
	/// <returns>The ILogger.</returns>
	ILogger GetLogger(System.Type type);

	/// <summary>
	/// Get an ILoggerfactory.
	/// </summary>
	/// <returns>The ILoggerFactory.</returns>
	ILoggerFactory GetLoggerFactory();
}
