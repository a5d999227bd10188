/*
 * Wraps log4net behind the ILog2 interface but reaches the library only through reflection, so
 * logging does nothing when log4net.dll is absent from the application base directory or the
 * "EnableLog4Net" option is false. The nested adapter loads and configures log4net once per
 * process and hands out logger objects and level objects. Each wrapper instance then resolves the
 * ILog method handles it invokes. A single static current level, read at type initialization from
 * the first appender's threshold, gates trace and debug calls for all instances. Changing that
 * level writes the first appender's threshold and raises a static event.
 */
using System;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Threading;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Represents the base class for log4net wrappers
    /// </summary>
    public abstract class Log4NetWrapperBase : ILog2
    {
        /// <summary>
        /// Declares the handler of the <see cref="LoggingLevelChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments of the related event.</param>
        public delegate void LoggingLevelChangedHandler(LoggingLevelChangedEventArgs e);

        /// <summary>
        /// Evaluated once when the type is first used, which triggers the adapter's one-time load
        /// and configuration of log4net; after that it changes only through SetCurrentLoggingLevel.
        /// </summary>
        private static Log4NetLoggingLevel currentLevel = GetCurrentLoggingLevel();

        /// <summary>
        /// Set only when the options turn log4net off; the constructor then returns before any
        /// lookup, so every method handle below also stays null.
        /// </summary>
        private readonly bool isLog4NetDisabled = false;
        /// <summary>
        /// Logger returned by LogManager.GetLogger(Type), typed object because log4net is reached
        /// only by reflection; it is the target of the Debug to Fatal handles.
        /// </summary>
        private readonly object logImpl;
        /// <summary>
        /// Logger taken from the repository by the type's full name; only the trace handle is
        /// invoked on it, through its Log(Type, Level, string, Exception) overload with the trace
        /// level.
        /// </summary>
        private readonly object loggerImpl;
        /// <summary>
        /// The method handles are resolved once per instance in the constructor and stay null when
        /// log4net is unavailable or disabled, which is what each logging method tests before
        /// invoking.
        /// </summary>
        private readonly MethodInfo traceMethod;
        private readonly MethodInfo debugMethod;
        private readonly MethodInfo debugFormatMethod;
        private readonly MethodInfo infoMethod;
        private readonly MethodInfo infoFormatMethod;
        private readonly MethodInfo warnMethod;
        private readonly MethodInfo warnFormatMethod;
        private readonly MethodInfo errorMethod;
        private readonly MethodInfo errorFormatMethod;
        private readonly MethodInfo fatalMethod;
        private readonly MethodInfo fatalFormatMethod;

        #region Event

        /// <summary>
        /// Backing delegate of the static event, shared by all instances; OnLoggingLevelChanged
        /// reads it once into a local before invoking it.
        /// </summary>
        private static LoggingLevelChangedHandler loggingLevelChanged;

        /// <summary>
        /// Inform if the current logging level is changed.
        /// </summary>
        public static event LoggingLevelChangedHandler LoggingLevelChanged
        {
            // Lock-free add: it combines the handler into a snapshot and publishes the result with
            // CompareExchange. If another thread changed the field in the meantime, the returned
            // value differs from the snapshot and the loop retries with that newer value, so no
            // concurrent subscription is lost.
            add
            {
                LoggingLevelChangedHandler delegate2;
                LoggingLevelChangedHandler delegate3 = loggingLevelChanged;
                do
                {
                    delegate2 = delegate3;
                    LoggingLevelChangedHandler delegate4 = (LoggingLevelChangedHandler)Delegate.Combine(delegate2, value);
                    delegate3 = Interlocked.CompareExchange<LoggingLevelChangedHandler>(ref loggingLevelChanged, delegate4, delegate2);
                }
                while (delegate3 != delegate2);
            }
            // Same compare-and-retry loop as add, using Delegate.Remove; removing a handler that
            // was never added leaves the chain unchanged.
            remove
            {
                LoggingLevelChangedHandler delegate2;
                LoggingLevelChangedHandler delegate3 = loggingLevelChanged;
                do
                {
                    delegate2 = delegate3;
                    LoggingLevelChangedHandler delegate4 = (LoggingLevelChangedHandler)Delegate.Remove(delegate2, value);
                    delegate3 = Interlocked.CompareExchange<LoggingLevelChangedHandler>(ref loggingLevelChanged, delegate4, delegate2);
                }
                while (delegate3 != delegate2);
            }
        }

        #endregion

        #region Class Const

        /// <summary>
        /// Holds the reflection handles into log4net that all wrappers share; every entry point
        /// calls Initialize first, so the first use of any member performs the one-time load.
        /// </summary>
        private static class Log4NetAdapter
        {
            private static readonly object SyncInitialize = new object(); //Use for locking the synchronized object.

            private static Assembly log4netAssembly;
            private static Type logManagerType;
            /// <summary>
            /// Set in the finally block whether initialization succeeded or not, so a failed
            /// attempt is never repeated.
            /// </summary>
            private static bool initializeDone = false;
            private static MethodInfo getILogImplMethod;
            private static MethodInfo getILoggerImplMethod;
            /// <summary>
            /// Logger repository returned by LogManager.GetRepository(); the level map,
            /// GetAppenders and the string GetLogger overload are all looked up on it.
            /// </summary>
            private static Object repository;

            public static Type LogManagerType
            {
                get
                {
                    Initialize();
                    return logManagerType;
                }
            }

            /// <summary>
            /// Level objects read from the repository's level map by name; they stay null when
            /// log4net was not loaded, and the wrapper compares appender thresholds against them by
            /// reference.
            /// </summary>
            internal static object TraceLevel { get; private set; }
            internal static object DebugLevel { get; private set; }
            internal static object InfoLevel { get; private set; }
            internal static object OffLevel { get; private set; }

            /// <summary>
            /// Invokes the static LogManager.GetLogger(Type) with a null target; it returns null
            /// when log4net was not found, so callers must handle a null logger.
            /// </summary>
            internal static object GetILogImpl(Type type)
            {
                Initialize();
                if (getILogImplMethod != null)
                {
                    return getILogImplMethod.Invoke(null, new object[] { type });
                }
                return null;
            }

            /// <summary>
            /// Invokes the repository's GetLogger(string) with the type's full name; it returns
            /// null when log4net was not loaded.
            /// </summary>
            internal static object GetILogggerImpl(Type type)
            {
                Initialize();
                if (getILoggerImplMethod != null)
                {
                    return getILoggerImplMethod.Invoke(repository, new object[] { type.FullName });
                }
                return null;
            }

            /// <summary>
            /// Looks up GetAppenders on the repository's runtime type on every call and returns the
            /// result as an Array; it does not test the repository for null, so its callers first
            /// test LogManagerType.
            /// </summary>
            internal static Array GetAppenders()
            {
                Initialize();
                var miRepository = repository.GetType().GetMethod("GetAppenders");
                return (miRepository.Invoke(repository, null) as Array);
            }

            private static void Initialize()
            {
#pragma warning disable 618
                // Unlocked fast path: once either flag is set, no lock is taken. The flag is
                // checked again inside the lock, so threads that race past this test run the load
                // only once.
                if (!initializeDone && log4netAssembly == null)
#pragma warning restore 618
                {
                    var sw = new StopwatchTracer();
#pragma warning disable 618
                    var isLockTaken = false;
                    try
                    {
                        // The ref overload reports whether the lock was acquired, so the finally
                        // block releases it only when it is held.
                        Monitor.Enter(SyncInitialize, ref isLockTaken);
                        //If initializeDone is false, then the flag is not set for the exception of the first time.
                        if (!initializeDone)
                        {
                            // The file is looked for in the application base directory; if it is not
                            // there, log4net is never loaded and every later call finds null
                            // adapters.
                            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.dll")))
                            {
                                // Loads the assembly by its simple name; the File.Exists test
                                // above checks only the base directory, and resolution is left to
                                // the runtime loader.
                                log4netAssembly = Assembly.Load(new AssemblyName("log4net"));
                                logManagerType = log4netAssembly.GetType("log4net.LogManager");

                                // The empty type array selects the parameterless GetRepository
                                // overload, which returns the default repository.
                                MethodInfo mGetRepository = LogManagerType.GetMethod("GetRepository", BindingFlags.Static | BindingFlags.Public, null, new Type[] { }, new ParameterModifier[0]);
                                repository = mGetRepository.Invoke(null, null);

                                // The LevelMap indexer is a property named Item, so each level is
                                // fetched by passing its name as the index argument.
                                PropertyInfo pLevelMap = repository.GetType().GetProperty("LevelMap");
                                object levelMaps = pLevelMap.GetValue(repository, null);
                                PropertyInfo pItem = levelMaps.GetType().GetProperty("Item");
                                TraceLevel = pItem.GetValue(levelMaps, new object[] { "TRACE" });
                                DebugLevel = pItem.GetValue(levelMaps, new object[] { "DEBUG" });
                                InfoLevel = pItem.GetValue(levelMaps, new object[] { "INFO" });
                                OffLevel = pItem.GetValue(levelMaps, new object[] { "OFF" });

                                // The overload taking a Type is selected explicitly here, while
                                // the repository's GetLogger below takes a string.
                                getILogImplMethod = logManagerType.GetMethod("GetLogger", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Type) }, new ParameterModifier[0]);
                                getILoggerImplMethod = repository.GetType().GetMethod("GetLogger", new Type[] { typeof(string) });

                                //Config appender path to avoid error messages about "log file is not specified"
                                Type threadContextType = log4netAssembly.GetType("log4net.ThreadContext");
                                PropertyInfo pThreadContextProperties = threadContextType.GetProperty("Properties", BindingFlags.Static | BindingFlags.Public);
                                PropertyInfo pThreadContextProperties2 = pThreadContextProperties.PropertyType.GetProperty("Item");
                                // PropertyInfo.SetValue takes the target, then the value, then the
                                // index array, so "LogFilePath" comes last as the indexer key and
                                // the folder path is the stored value. The property is set before
                                // Configure runs below.
                                pThreadContextProperties2.SetValue(pThreadContextProperties.GetValue(null, null),
#pragma warning restore 618
                                    // ReSharper disable AssignNullToNotNullAttribute
                                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Selmenex Zenlelio\\ZEN",
                                    // ReSharper restore AssignNullToNotNullAttribute
#pragma warning disable 618
                                    new object[] { "LogFilePath" });

                                var xmlConfType = log4netAssembly.GetType("log4net.Config.XmlConfigurator");
#pragma warning restore 618
                                var mConfig = xmlConfType.GetMethod("Configure", BindingFlags.Static | BindingFlags.Public, null, new Type[] { }, new ParameterModifier[0]);
#pragma warning disable 618
                                // Parameterless XmlConfigurator.Configure reads the log4net
                                // section of the application's configuration file; because the
                                // method is static, the target argument is ignored.
                                mConfig.Invoke(xmlConfType, null);
                            }
                        }
                    }
                    catch (Exception) //fail to init, maybe because the application already did this.
                    {
                    }
                    finally
                    {
                        // Because the flag is set here even after a failure, initialization is
                        // attempted only once; later calls see the null handles and treat log4net
                        // as unavailable.
                        initializeDone = true;
                        if (isLockTaken)
                        {
                            Monitor.Exit(SyncInitialize);
                        }
                    }
#pragma warning restore 618
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of a LogWrapper class.
        /// </summary>
        /// <param name="type">The type of the logger.</param>
        protected Log4NetWrapperBase(Type type)
        {
            // A null Options.Instance counts as enabled; only an explicit false for
            // "EnableLog4Net" (the default is true) disables the wrapper.
            var options = Options.Instance;
            if (options != null)
            {
                if (!options.GetValue("EnableLog4Net", true))
                {
                    isLog4NetDisabled = true;
                    return;
                }
            }

            Type iLogImplType = null;
            // Any exception from the adapter is swallowed; the outcome is judged only by whether
            // the ILog interface was found.
            try
            {
                logImpl = Log4NetAdapter.GetILogImpl(type);
                if (logImpl != null)
                {
                    iLogImplType = logImpl.GetType().GetInterface("log4net.ILog");
                }
                loggerImpl = Log4NetAdapter.GetILogggerImpl(type);
            }
            catch (Exception)
            {
            }
            // Without the log4net.ILog interface, the wrapper writes one line to
            // System.Diagnostics.Trace and keeps all handles null, so each logging call returns at
            // once.
            if (iLogImplType == null)
            {
                Trace.WriteLine("Log4Net is not available.");
                return;
            }
            var sw = new StopwatchTracer();
            // The trace handle is resolved on the repository logger's runtime type, with the level
            // parameter typed from the trace level object's own type.
            traceMethod = loggerImpl.GetType().GetMethod("Log", new Type[] { typeof(Type), Log4NetAdapter.TraceLevel.GetType(), typeof(string), typeof(Exception) });
            // These handles come from the ILog interface, so they bind to interface methods; each
            // Format handle takes a single object[] parameter that receives the args array.
            debugMethod = iLogImplType.GetMethod("Debug", new Type[] { typeof(string) });
            debugFormatMethod = iLogImplType.GetMethod("DebugFormat", new Type[] { typeof(string), typeof(object[]) });
            infoMethod = iLogImplType.GetMethod("Info", new Type[] { typeof(string) });
            infoFormatMethod = iLogImplType.GetMethod("InfoFormat", new Type[] { typeof(string), typeof(object[]) });
            warnMethod = iLogImplType.GetMethod("Warn", new Type[] { typeof(string) });
            warnFormatMethod = iLogImplType.GetMethod("WarnFormat", new Type[] { typeof(string), typeof(object[]) });
            errorMethod = iLogImplType.GetMethod("Error", new Type[] { typeof(string) });
            errorFormatMethod = iLogImplType.GetMethod("ErrorFormat", new Type[] { typeof(string), typeof(object[]) });
            fatalMethod = iLogImplType.GetMethod("Fatal", new Type[] { typeof(string) });
            fatalFormatMethod = iLogImplType.GetMethod("FatalFormat", new Type[] { typeof(string), typeof(object[]) });
        }

        #endregion

        #region Property

        /// <summary>
        /// Indicates the current logging level. Log4Net could have its own settings.
        /// Use the <see cref="LoggingLevelChanged"/> event to be informed about changes.
        /// The level is read from and written to the threshold of the first appender.
        /// </summary>
        public static Log4NetLoggingLevel CurrentLoggingLevel
        {
            // Returns the cached level without querying log4net, so thresholds changed directly in
            // log4net are not reflected here.
            get { return currentLevel; }

            set
            {
                // An equal value skips the call. When log4net is missing or has no appenders,
                // SetCurrentLoggingLevel returns before storing, so the getter keeps returning the
                // old level.
                if (currentLevel != value)
                {
                    SetCurrentLoggingLevel(value);
                }
            }
        }

        /// <summary>
        /// True only at Trace, while the debug check also accepts Trace; both mirror the gates in
        /// OnLogTrace and OnLogDebug.
        /// </summary>
        bool ILog2.IsTraceEnabled
        {
            get { return currentLevel == Log4NetLoggingLevel.Trace; }
        }

        bool ILog2.IsDebugEnabled
        {
            get { return currentLevel == Log4NetLoggingLevel.Debug || currentLevel == Log4NetLoggingLevel.Trace; }
        }

        /// <summary>
        /// Gets or sets whether full (debug) logging is on; switching it off returns to Info.
        /// </summary>
        public static bool IsFullLoggingLevelEnabled
        {
            get { return currentLevel == Log4NetLoggingLevel.Debug || currentLevel == Log4NetLoggingLevel.Trace; }
            // Example: from Trace, setting true moves to Debug; from Off, setting false moves to
            // Info, not back to Off.
            set { CurrentLoggingLevel = value ? Log4NetLoggingLevel.Debug : Log4NetLoggingLevel.Info; }
        }

        #endregion

        #region Method

        #region ILog2 Members

        /// <summary>
        /// Each explicit ILog2 member forwards to a protected virtual counterpart, so subclasses
        /// change the behavior by overriding the On methods.
        /// </summary>
        void ILog2.Trace(object message)
        {
            OnLogTrace(message);
        }

        void ILog2.TraceFormat(string format, params object[] args)
        {
            OnLogTraceFormat(format, args);
        }

        void ILog2.Debug(object message)
        {
            OnLogDebug(message);
        }

        void ILog2.DebugFormat(string format, params object[] args)
        {
            OnLogDebugFormat(format, args);
        }

        void ILog2.Info(object message)
        {
            OnLogInfo(message);
        }

        void ILog2.InfoFormat(string format, params object[] args)
        {
            OnLogInfoFormat(format, args);
        }

        void ILog2.Warn(object message)
        {
            OnLogWarn(message);
        }

        void ILog2.WarnFormat(string format, params object[] args)
        {
            OnLogWarnFormat(format, args);
        }

        void ILog2.Error(object message)
        {
            OnLogError(message);
        }

        void ILog2.ErrorFormat(string format, params object[] args)
        {
            OnLogErrorFormat(format, args);
        }

        void ILog2.Fatal(object message)
        {
            OnLogFatal(message);
        }

        void ILog2.FatalFormat(string format, params object[] args)
        {
            OnLogFatalFormat(format, args);
        }

        #endregion

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogTrace(object message)
        {
            // Trace requires the level to be exactly Trace; the call also returns when the handle
            // is null or the wrapper is disabled.
            if (currentLevel != Log4NetLoggingLevel.Trace || this.traceMethod == null || isLog4NetDisabled)
            {
                return;
            }
            // The arguments map to Log(Type, Level, string, Exception): no boundary type, the
            // trace level, the message and no exception.
            traceMethod.Invoke(loggerImpl, new object[] { null, Log4NetAdapter.TraceLevel, message, null });
        }

        /// <summary>
        /// Logs a trace message using the string.Format method.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogTraceFormat(string format, params object[] args)
        {
            if (currentLevel != Log4NetLoggingLevel.Trace || this.traceMethod == null || isLog4NetDisabled)
            {
                return;
            }
            // The message is formatted here with the invariant culture because the Log overload
            // accepts only a finished string; the other levels pass format and args to log4net's
            // own Format methods.
            traceMethod.Invoke(loggerImpl, new object[] { null, Log4NetAdapter.TraceLevel, string.Format(CultureInfo.InvariantCulture, format, args), null });
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogDebug(object message)
        {
            // Debug passes at Debug or Trace; the level is tested first, so nothing is invoked at
            // Info or Off.
            if ((currentLevel != Log4NetLoggingLevel.Debug && currentLevel != Log4NetLoggingLevel.Trace) ||
                debugMethod == null || isLog4NetDisabled)
            {
                return;
            }
            debugMethod.Invoke(logImpl, new object[] { message });
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogDebugFormat(string format, params object[] args)
        {
            if ((currentLevel != Log4NetLoggingLevel.Debug && currentLevel != Log4NetLoggingLevel.Trace) ||
                debugFormatMethod == null || isLog4NetDisabled)
            {
                return;
            }
            // args is placed as one element so that it fills the single object[] parameter instead
            // of being spread across several.
            debugFormatMethod.Invoke(logImpl, new object[] { format, args });
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogInfo(object message)
        {
            // Info, Warn, Error and Fatal have no local level check; whether they are written is
            // left to log4net's own thresholds.
            if (infoMethod == null || isLog4NetDisabled)
            {
                return;
            }
            infoMethod.Invoke(logImpl, new object[] { message });
        }

        /// <summary>
        /// Sends an informational message using the string.Format method.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogInfoFormat(string format, params object[] args)
        {
            if (infoFormatMethod == null || isLog4NetDisabled)
            {
                return;
            }
            infoFormatMethod.Invoke(logImpl, new object[] { format, args });
        }

        /// <summary>
        /// Sends a warning.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogWarn(object message)
        {
            if (warnMethod == null || isLog4NetDisabled)
            {
                return;
            }
            warnMethod.Invoke(logImpl, new object[] { message });
        }

        /// <summary>
        /// Logs a warning message using the string.Format method.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogWarnFormat(string format, params object[] args)
        {
            if (warnFormatMethod == null || isLog4NetDisabled)
            {
                return;
            }
            warnFormatMethod.Invoke(logImpl, new object[] { format, args });
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogError(object message)
        {
            if (errorMethod == null || isLog4NetDisabled)
            {
                return;
            }
            errorMethod.Invoke(logImpl, new object[] { message });
        }

        /// <summary>
        /// Logs an error message using the string.Format method.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogErrorFormat(string format, params object[] args)
        {
            if (errorFormatMethod == null || isLog4NetDisabled)
            {
                return;
            }
            errorFormatMethod.Invoke(logImpl, new object[] { format, args });
        }

        /// <summary>
        /// Logs a fatal error message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        protected virtual void OnLogFatal(object message)
        {
            if (fatalMethod == null || isLog4NetDisabled)
            {
                return;
            }
            fatalMethod.Invoke(logImpl, new object[] { message });
        }

        /// <summary>
        /// Logs a fatal error message using the string.Format method.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The format arguments.</param>
        protected virtual void OnLogFatalFormat(string format, params object[] args)
        {
            if (fatalFormatMethod == null || isLog4NetDisabled)
            {
                return;
            }
            fatalFormatMethod.Invoke(logImpl, new object[] { format, args });
        }

        /// <summary>
        /// Get current logging level from Log4Net.
        /// </summary>
        /// <returns>Log4NetLoggingLevel value.</returns>
        private static Log4NetLoggingLevel GetCurrentLoggingLevel()
        {
            // A null LogManagerType means log4net was not loaded, and the level then defaults to
            // Info.
            if (Log4NetAdapter.LogManagerType == null)
            {
                return Log4NetLoggingLevel.Info;
            }
            var appenders = Log4NetAdapter.GetAppenders();
            if (appenders != null)
            {
                int count = appenders.Length;
                if (count > 0)
                {
                    // Only the first appender's threshold is read; any other appenders are
                    // ignored.
                    var firstAppender = appenders.GetValue(0);
                    var firstAppenderType = firstAppender.GetType();
                    var thresholdProperty = firstAppenderType.GetProperty("Threshold");
                    var thresholdValue = thresholdProperty.GetValue(firstAppender, null);
                    // The comparison is by reference, because both sides are typed object, so it
                    // matches only the level instances taken from the level map.
                    if (thresholdValue == Log4NetAdapter.TraceLevel)
                    {
                        return Log4NetLoggingLevel.Trace;
                    }
                    if (thresholdValue == Log4NetAdapter.DebugLevel)
                    {
                        return Log4NetLoggingLevel.Debug;
                    }
                    if (thresholdValue == Log4NetAdapter.InfoLevel)
                    {
                        return Log4NetLoggingLevel.Info;
                    }
                    if (thresholdValue == Log4NetAdapter.OffLevel)
                    {
                        return Log4NetLoggingLevel.Off;
                    }
                }
            }
            // Reached when there are no appenders or the threshold is none of the four known
            // levels. Example: log4net loaded with zero appenders gives Off, while log4net absent
            // gives Info.
            return Log4NetLoggingLevel.Off;
        }

        /// <summary>
        /// Set the logging level to Log4Net.
        /// </summary>
        /// <param name="level">The new logging level.</param>
        private static void SetCurrentLoggingLevel(Log4NetLoggingLevel level)
        {
            // Without log4net nothing is stored, so currentLevel keeps its value.
            if (Log4NetAdapter.LogManagerType == null)
            {
                return;
            }
            var appenders = Log4NetAdapter.GetAppenders();
            if (appenders != null)
            {
                int count = appenders.Length;
                if (count > 0)
                {
                    var firstAppender = appenders.GetValue(0);
                    var firstAppenderType = firstAppender.GetType();
                    var thresholdProperty = firstAppenderType.GetProperty("Threshold");
                    // Looked up on the appender's runtime type before the switch and invoked after
                    // the threshold is written.
                    var activateOptionsMethod = firstAppenderType.GetMethod("ActivateOptions");
                    switch (level)
                    {
                        case Log4NetLoggingLevel.Off:
                            thresholdProperty.SetValue(firstAppender, Log4NetAdapter.OffLevel, null);
                            break;
                        case Log4NetLoggingLevel.Info:
                            thresholdProperty.SetValue(firstAppender, Log4NetAdapter.InfoLevel, null);
                            break;
                        case Log4NetLoggingLevel.Debug:
                            thresholdProperty.SetValue(firstAppender, Log4NetAdapter.DebugLevel, null);
                            break;
                        case Log4NetLoggingLevel.Trace:
                            thresholdProperty.SetValue(firstAppender, Log4NetAdapter.TraceLevel, null);
                            break;
                    }
                    // currentLevel is updated before ActivateOptions and before the event, so
                    // handlers that read CurrentLoggingLevel see the new value.
                    var oldLevel = currentLevel;
                    currentLevel = level;
                    activateOptionsMethod.Invoke(firstAppender, null);
                    OnLoggingLevelChanged(oldLevel, currentLevel);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="LoggingLevelChanged"/> event.
        /// </summary>
        /// <param name="oldLevel">The old logging level.</param>
        /// <param name="newLevel">The new logging level.</param>
        private static void OnLoggingLevelChanged(Log4NetLoggingLevel oldLevel, Log4NetLoggingLevel newLevel)
        {
            // Copying the field first means a concurrent remove cannot set it to null between the
            // test and the call.
            var handler = loggingLevelChanged;
            if (handler != null)
            {
                handler(new LoggingLevelChangedEventArgs()
                                    {
                                        OldLoggingLevel = oldLevel,
                                        NewLoggingLevel = newLevel,
                                    });
            }
        }

        #endregion
    }
}
