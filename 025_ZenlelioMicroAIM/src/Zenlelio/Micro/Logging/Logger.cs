/*
 * The logging entry point that the AIM program's hooks call: writes a message at trace level to the
 * log (log4net), under this logger's name.
 */
using log4net;
using log4net.Core;

namespace Zenlelio.Micro.Logging
{
    public static class Logger
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Writes the message at trace level; nothing is written while trace is not enabled.
        /// </summary>
        public static void Trace(string message)
        {
            Log.Logger.Log(typeof(Logger), Level.Trace, message, null);
        }
    }
}
