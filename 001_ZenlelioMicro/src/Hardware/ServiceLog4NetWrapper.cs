/*
 * Logger that, besides normal logging through its base class, shows info, warning, error and fatal
 * messages to the user as asynchronous user information from the service manager. Each override
 * first forwards the text, if a service manager exists, and then calls the base method, so the
 * user notice is requested before the log entry is written. Loggers come only from GetLogger,
 * which creates a new wrapper on every call.
 */
using System;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Hardware
{
  public class ServiceLog4NetWrapper : Log4NetWrapperBase
  {
    private ServiceLog4NetWrapper(Type type) : base(type)
    {
    }

    public static ILog2 GetLogger(Type type)
    {
      return new ServiceLog4NetWrapper(type);
    }

    protected override void OnLogInfo(object message)
    {
      // A null message returns before the base call, so it is neither shown nor logged; the
      // warning, error and fatal overloads do the same.
      if (message == null)
        return;

      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Info, message.ToString()));
      }

      base.OnLogInfo(message);
    }

    protected override void OnLogInfoFormat(string format, params object[] args)
    {
      if (ServiceManager.Instance != null)
      {
        // The user text is formatted here, while the base method receives the format and arguments
        // unexpanded.
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Info, string.Format(format, args)));
      }

      base.OnLogInfoFormat(format, args);
    }

    protected override void OnLogWarn(object message)
    {
      if (message == null)
        return;

      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Warning, message.ToString()));
      }

      base.OnLogWarn(message);
    }

    protected override void OnLogWarnFormat(string format, params object[] args)
    {
      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Warning, string.Format(format, args)));
      }

      base.OnLogWarnFormat(format, args);
    }

    protected override void OnLogError(object message)
    {
      if (message == null)
        return;

      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Error, message.ToString()));
      }

      base.OnLogError(message);
    }

    protected override void OnLogErrorFormat(string format, params object[] args)
    {
      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Error, string.Format(format, args)));
      }

      base.OnLogErrorFormat(format, args);
    }

    protected override void OnLogFatal(object message)
    {
      if (message == null)
        return;

      if (ServiceManager.Instance != null)
      {
        // Fatal messages are shown to the user as errors, since the same Error type is used for
        // both.
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Error, message.ToString()));
      }

      base.OnLogFatal(message);
    }

    protected override void OnLogFatalFormat(string format, params object[] args)
    {
      if (ServiceManager.Instance != null)
      {
        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(UserInformationType.Error, string.Format(format, args)));
      }

      base.OnLogFatalFormat(format, args);
    }
  }
}
