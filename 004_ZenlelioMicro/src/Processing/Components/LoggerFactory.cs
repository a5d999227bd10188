/*
 * Hands out ILog2 loggers for processing function types, chosen by two switches on a lazily
 * created shared instance: log4net output and user notifications through LocalEventLog. GetLogger
 * combines the switches into a number and returns one of four loggers: a no-op logger, a log4net
 * logger, the shared notification logger, or a Multilogger that forwards every call to both. The
 * notification logger and the null logger are single instances reused by all callers, while
 * log4net loggers come from Log4NetWrapper per type. Changing a switch affects only loggers
 * obtained afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Processing.Components
{
    internal sealed class LoggerFactory
    {
        /// <summary>
        /// Lazy creates the instance once, on first access to Instance. Notifications start enabled
        /// only when a WPF Application exists, so outside a WPF host only log4net is on.
        /// </summary>
        private static readonly Lazy<LoggerFactory> instance = new Lazy<LoggerFactory>(() => 
            new LoggerFactory
                {
                    IsLog4NetEnabled = true,
                    IsUserInformationEnabled = System.Windows.Application.Current != null
                });

        public static LoggerFactory Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Settable on the shared instance, so a change applies to every later GetLogger call in
        /// the process.
        /// </summary>
        public bool IsUserInformationEnabled
        {
            get; set;
        }

        public bool IsLog4NetEnabled
        {
            get; set;
        }

        public ILog2 GetLogger(Type processingFunctionType)
        {
            // Bit 0x01 stands for log4net and bit 0x02 for user notifications; with both enabled
            // the sum is 0x01 + 0x02 = 0x03, which selects the Multilogger.
            byte controlByte = (byte) (IsLog4NetEnabled ? 0x01 : 0x00);
            controlByte += (byte) (IsUserInformationEnabled ? 0x02 : 0x00);

            switch (controlByte)
            {
                case 0x00:
                    return nullLogger;
                case 0x01:
                    return Log4NetWrapper.GetLogger(processingFunctionType);
                case 0x02:
                    return userInformation;
                case 0x03:
                    // A new Multilogger is created on every call for this combination, wrapping
                    // the shared notification logger.
                    return new Multilogger(Log4NetWrapper.GetLogger(processingFunctionType), userInformation);
                default:
                    return nullLogger;
            }
        }

        /// <summary>
        /// One notification logger serves all types, because its output does not depend on the
        /// requesting type.
        /// </summary>
        private readonly UserInformationLogger userInformation = new UserInformationLogger();
        private readonly NullLogger nullLogger = new NullLogger();

        /// <summary>
        /// Turns log calls into UserInformation entries added to LocalEventLog.Instance. Debug
        /// calls are dropped, Fatal is recorded as Error, and IsDebugEnabled is always false.
        /// </summary>
        private sealed class UserInformationLogger : ILog2
        {
            #region ILogger2 methods

            public bool IsTraceEnabled
            {
                get { return false; }
            }

            public void Trace(object message)
            {
            }

            public void TraceFormat(string format, params object[] args)
            {
            }

            public bool IsDebugEnabled
            {
                get { return false; }
            }

            public void Debug(object message)
            {
            }

            public void DebugFormat(string format, params object[] args)
            {
            }

            public void Error(object message)
            {
                Log(UserInformationType.Error, message);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                // string.Format throws FormatException, before anything is logged, when format
                // refers to more arguments than args supplies.
                Error(string.Format(format, args));
            }

            public void Fatal(object message)
            {
                Log(UserInformationType.Error, message);
            }

            public void FatalFormat(string format, params object[] args)
            {
                Fatal(string.Format(format, args));
            }

            /// <summary>
            /// log message as info - normaly useful for debugging-like things - possibly sensible for log/report files
            /// </summary>
            /// <param name="message"></param>
            public void Info(object message)
            {
                Log(UserInformationType.Info, message);
            }

            public void InfoFormat(string format, params object[] args)
            {
                Info(string.Format(format, args));
            }

            public void Warn(object message)
            {
                Log(UserInformationType.Warning, message);
            }

            public void WarnFormat(string format, params object[] args)
            {
                Warn(string.Format(format, args));
            }

            #endregion

            #region Private methods

            private static void Log(UserInformationType UserInformationType, object message)
            {
                // Null messages are ignored; any other message is stored as its ToString text with
                // the given type.
                if (message != null)
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType, message.ToString()));
            }

            #endregion
        }

        #region private class Multilogger

        /// <summary>
        /// Forwards each call to all wrapped loggers, so one call produces both a log4net entry and
        /// a notification.
        /// </summary>
        private sealed class Multilogger : ILog2
        {
            private readonly List<ILog2> loggers;

            public Multilogger(params ILog2[] loggers)
            {
                if (loggers == null)
                    throw new ArgumentNullException("loggers");

                // make a copy
                var l = new ILog2[loggers.Length];
                // Copying the array keeps later changes to the caller's array from altering which
                // loggers receive messages.
                Array.Copy(loggers, l, loggers.Length);
                this.loggers = l.ToList();
            }

            public bool IsTraceEnabled
            {
                get { return loggers.Any(logger => logger.IsTraceEnabled); }
            }

            public void Trace(object message)
            {
                loggers.ForEach(logger => logger.Trace(message));
            }

            public void TraceFormat(string format, params object[] args)
            {
                loggers.ForEach(logger => logger.TraceFormat(format, args));
            }

            public bool IsDebugEnabled
            {
                // True if any wrapped logger has debug enabled. The notification logger always
                // reports false, so in the combination GetLogger builds, this follows log4net.
                get { return loggers.Any(logger => logger.IsDebugEnabled);}
            }

            /// <summary>
            /// log with high level - normaly useful for debugging-like things - e.g. config information, return codes
            /// </summary>
            /// <param name="message"></param>
            public void Debug(object message)
            {
                loggers.ForEach(logger => logger.Debug(message));

            }

            /// <summary>
            /// log message as info - normaly useful for debugging-like things - possibly sensible for log/report files
            /// </summary>
            /// <param name="message"></param>
            public void Info(object message)
            {
                loggers.ForEach(logger => logger.Info(message));
            }

            public void Warn(object message)
            {
                loggers.ForEach(logger => logger.Warn(message));
            }

            public void Error(object message)
            {
                loggers.ForEach(logger => logger.Error(message));
            }

            public void Fatal(object message)
            {
                loggers.ForEach(logger => logger.Fatal(message));
            }

            public void DebugFormat(string format, params object[] args)
            {
                loggers.ForEach(logger => logger.DebugFormat(format, args));
            }

            public void InfoFormat(string format, params object[] args)
            {
                loggers.ForEach(logger => logger.InfoFormat(format, args));
            }

            public void WarnFormat(string format, params object[] args)
            {
                loggers.ForEach(logger => logger.WarnFormat(format, args));
            }

            public void ErrorFormat(string format, params object[] args)
            {
                // Format and args are passed on unformatted, so each wrapped logger does its own
                // formatting.
                loggers.ForEach(logger => logger.ErrorFormat(format, args));
            }

            public void FatalFormat(string format, params object[] args)
            {
                loggers.ForEach(logger => logger.FatalFormat(format, args));
            }
        }

        /// <summary>
        /// Accepts every call and does nothing; GetLogger returns it when both switches are off.
        /// </summary>
        private sealed class NullLogger : ILog2
        {
            public bool IsTraceEnabled
            {
                get { return false; }
            }

            public void Trace(object message)
            {
            }

            public void TraceFormat(string format, params object[] args)
            {
            }

            public bool IsDebugEnabled
            {
                get { return false; }
            }

            public void Debug(object message)
            {
            }

            public void Info(object message)
            {
            }

            public void Warn(object message)
            {
            }

            public void Error(object message)
            {
            }

            public void Fatal(object message)
            {
            }

            public void DebugFormat(string format, params object[] args)
            {
            }

            public void InfoFormat(string format, params object[] args)
            {
            }

            public void WarnFormat(string format, params object[] args)
            {
            }

            public void ErrorFormat(string format, params object[] args)
            {
            }

            public void FatalFormat(string format, params object[] args)
            {
            }
        }
        #endregion
    }
}
