using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// Provides convenient extension methods for an <see cref="ILogger"/>.
  /// </summary>
  public static class LoggerExtensions
  {
    /// <summary>
    /// Built once in the static constructor from Environment.UserName, so the value captured at
    /// type initialization is used for the rest of the process.
    /// </summary>
    private static readonly GdprObfuscator Obfuscator;

    static LoggerExtensions()
    {
      Obfuscator = new GdprObfuscator(Environment.UserName);
    }

    public static bool IsDebugEnabled(this ILogger logger)
    {
      return logger.IsEnabled(LogLevel.Debug);
    }

    public static bool IsTraceEnabled(this ILogger logger)
    {
      return logger.IsEnabled(LogLevel.Trace);
    }

    public static void Trace(this ILogger logger, object message)
    {
      // No exception object is passed. An Exception given as the message reaches FormatMessage as
      // the state instead.
      logger.Log<object>(LogLevel.Trace, default, message, null, FormatMessage);
    }

    public static void TraceFormat(this ILogger logger, string? format, params object?[]? args)
    {
      // Checking the level first skips string.Format entirely when the level is off. A null result
      // from StringFormat is still logged and comes out as an empty string.
      if (logger.IsEnabled(LogLevel.Trace))
      {
        var msg = logger.StringFormat(format, args);
        logger.Trace(msg);
      }
    }

    public static void Debug(this ILogger logger, object message)
    {
      logger.Log<object>(LogLevel.Debug, default, message, null, FormatMessage);
    }

    public static void DebugFormat(this ILogger logger, string? format, params object?[]? args)
    {
      if (logger.IsEnabled(LogLevel.Debug))
      {
        var msg = logger.StringFormat(format, args);
        logger.Debug(msg);
      }
    }

    public static void Info(this ILogger logger, object message)
    {
      logger.Log<object>(LogLevel.Information, default, message, null, FormatMessage);
    }

    public static void InfoFormat(this ILogger logger, string? format, params object?[]? args)
    {
      if (logger.IsEnabled(LogLevel.Information))
      {
        var msg = logger.StringFormat(format, args);
        logger.Info(msg);
      }
    }

    public static void Warn(this ILogger logger, object message)
    {
      logger.Log<object>(LogLevel.Warning, default, message, null, FormatMessage);
    }

    public static void WarnFormat(this ILogger logger, string? format, params object?[]? args)
    {
      if (logger.IsEnabled(LogLevel.Warning))
      {
        var msg = logger.StringFormat(format, args);
        logger.Warn(msg);
      }
    }

    public static void Error(this ILogger logger, object message)
    {
      logger.Log<object>(LogLevel.Error, default, message, null, FormatMessage);
    }

    public static void ErrorFormat(this ILogger logger, string? format, params object?[]? args)
    {
      if (logger.IsEnabled(LogLevel.Error))
      {
        var msg = logger.StringFormat(format, args);
        logger.Error(msg);
      }
    }

    public static void Fatal(this ILogger logger, object message)
    {
      logger.Log<object>(LogLevel.Critical, default, message, null, FormatMessage);
    }

    public static void FatalFormat(this ILogger logger, string? format, params object?[]? args)
    {
      if (logger.IsEnabled(LogLevel.Critical))
      {
        var msg = logger.StringFormat(format, args);
        logger.Fatal(msg);
      }
    }

    public static void FailAndLogError(this ILogger log, string? message, [CallerMemberName] string? method = null)
    {
      // Passing false means the message is always logged, prefixed with the caller's member name.
      AssertAndLogError(log, false, message, method);
    }

    public static void AssertAndLogError(this ILogger? log, bool condition, string? message, [CallerMemberName] string? method = null)
    {
      if (!condition)
      {
        // For example, a call from LoadDefaults with message x logs "LoadDefaults(): x".
        message = method + "(): " + message;
        // Called only when a log is given, so a null log is skipped when the condition fails.
        log?.Error(message);
      }
    }

    private static string? FormatMessage(object message, Exception? exception)
    {
      var messageAsStr = string.Empty;
      // Only string and Exception messages produce text; any other object, including null, gives
      // an empty string.
      if (message is string stringMessage)
      {
        messageAsStr = Obfuscator.ObfuscateOsUserNameFromPathsInLogMessage(stringMessage) ?? "";
      }
      else if (message is Exception ex)
      {
        messageAsStr = Obfuscator.ObfuscateOsUserNameFromPaths(ex) ?? "";
      }

      return messageAsStr;
    }

    private static string? StringFormat(this ILogger logger, string? format, params object?[]? args)
    {
      try
      {
        if (format is null)
        {
          return null;
        }

        // Without arguments the format is returned untouched, so braces such as {0} stay literal
        // instead of throwing.
        if (args is null || args.Length == 0)
        {
          return format;
        }

        // Invariant culture keeps numbers and dates independent of the machine locale, for example
        // 1.5 instead of 1,5.
        return string.Format(CultureInfo.InvariantCulture, format, args);
      }
      catch (Exception e)
      {
        // A FormatException, such as {1} with only one argument, is reported as a warning through
        // the same logger, and the caller then logs null.
        logger.Warn($"Exception while rendering format [{format}] {e}");
        return null;
      }
    }
  }
}
