using System;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// Zenlelio-MIC implementation of an <see cref="ILogger"/>.
  /// Provides a bridge to the real implementation of a logger.
  /// In unit test mode the real logger is queried again until the service is available.
  /// Otherwise, the real logger is immediately retrieved from the service registry.
  /// </summary>
  public class Logger : ILogger
  {
    /// <summary>
    /// Only used in unit test mode, where the service provider may appear later; it is reset to
    /// null after a failed lookup so the next access builds a fresh query.
    /// </summary>
    private CachedNestedQuery<IApplicationServiceProvider, ILogger>? loggerQuery;
    private Type ownerType;
    private ILogger? innerLoggerInstance;

    /// <summary>
    /// Initializes a new instance of the <see cref="Logger"/> class.
    /// </summary>
    /// <param name="type">The data type to get the logger for this type.</param>
    public Logger(Type type)
    {
      this.ownerType = type;
      // Resolves the inner logger eagerly so that outside unit test mode it is cached from
      // construction on.
      var logger = this.InnerLogger;
    }

    private ILogger? InnerLogger
    {
      get
      {
        if (this.innerLoggerInstance != null)
        {
          return this.innerLoggerInstance;
        }

        // In unit test mode a null result is never cached, so logging keeps retrying until the
        // logger service is registered.
        if (RuntimeModeChecker.IsInUnitTestMode)
        {
          this.loggerQuery ??= new CachedNestedQuery<IApplicationServiceProvider, ILogger>(() => ApplicationServiceProvider.Instance, CreateInnerLogger);
          var logger = this.loggerQuery.GetResult();
          if (logger == null)
          {
            this.loggerQuery = null; // try to create inner logger on next inner accessor
          }

          return logger;
        }

        // Outside unit test mode a null result is not cached either, so a missing service is
        // looked up again on every access.
        this.innerLoggerInstance = this.CreateInnerLogger(ApplicationServiceProvider.Instance);

        return this.innerLoggerInstance;
      }
    }

    /// <inheritdoc />
    public IDisposable? BeginScope<TState>(TState state)
    {
      // Scopes are not forwarded to the inner logger; callers always get null.
      return default;
    }

    /// <inheritdoc />
    public bool IsEnabled(LogLevel logLevel)
    {
      // Without an inner logger every level reports disabled, so the Format helpers skip
      // formatting entirely.
      return this.InnerLogger?.IsEnabled(logLevel) ?? false;
    }

    /// <inheritdoc />
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
      this.InnerLogger?.Log(logLevel, eventId, state, exception, formatter);
    }

    private ILogger? CreateInnerLogger(IApplicationServiceProvider asp)
    {
      // Returns null when the provider or the logger creation service is missing instead of
      // throwing.
      var creatorService = asp?.TryGetService<ICreateILoggerService>();
      return creatorService?.GetLogger(this.ownerType);
    }
  }
}
