/*
 * Lets scripts show and close the progress message window. It sends named requests through the
 * scripting provider, which finds a handler method of that name and runs it on the UI thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting
{
    public class ZenProgressInfo : StandardOleMarshalObject
    {
        /// <summary>
        /// Shows the specified message in the message window.
        /// </summary>
        /// <param name="info">The message for the message window.</param>
        public void Show(String info)
        {
            // The message is the only argument passed to the handler. Whether a handler was found
            // is ignored, so a missing handler makes the call do nothing.
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "ShowProgressInfo", new object[] { info });
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
        }

        /// <summary>
        /// Closes the message window.
        /// </summary>
        public void Close()
        {
            // A null argument array invokes the handler with no arguments.
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "CloseProgressInfo", null);
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
        }
    }
}
