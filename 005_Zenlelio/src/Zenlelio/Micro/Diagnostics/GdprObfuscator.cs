using System;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Keeps the operating system's user name out of log messages: where it stands as a folder of
    /// a path (e.g. C:\Users\name\Documents) it is replaced by "***".
    /// </summary>
    public class GdprObfuscator
    {
        private const string Replacement = "***";

        private readonly Regex userNameInPath;

        public GdprObfuscator(string osUserName)
        {
            if (!string.IsNullOrEmpty(osUserName))
            {
                this.userNameInPath = new Regex(@"(?<=[\\/])" + Regex.Escape(osUserName) + @"(?=[\\/]|$)", RegexOptions.IgnoreCase);
            }
        }

        public string ObfuscateOsUserNameFromPathsInLogMessage(string message)
        {
            if (message == null || this.userNameInPath == null)
            {
                return message;
            }

            return this.userNameInPath.Replace(message, Replacement);
        }

        public string ObfuscateOsUserNameFromPaths(Exception exception)
        {
            return exception == null ? null : this.ObfuscateOsUserNameFromPathsInLogMessage(exception.ToString());
        }
    }
}
