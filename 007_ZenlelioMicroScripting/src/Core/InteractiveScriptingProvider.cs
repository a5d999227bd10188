/*
 * Routes script requests to plug-in handler methods by name and runs them on the WPF UI thread.
 * ProcessRequest takes the types registered for IInteractiveScriptingFunctions and picks the first
 * one with a public method named after the request's function. It calls that method statically
 * through the application dispatcher, passes the request's additional data as arguments, and
 * stores the result in the request. While a request runs, it is exposed through the static
 * CurrentRequest. CanProcessRequests sends a one-time InitializeAcquisitionTab request and caches
 * its boolean answer for the rest of the process.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Scripting.Core
{
    public class InteractiveScriptingProvider
    {
        /// <summary>
        /// Matches the signature of InvokeRequest so it can be passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void RequestDelegate(MethodInfo info, InteractiveScriptingRequest request);

        /// <summary>
        /// Null means the initialization request has not been sent yet. Once set, the value is
        /// never reset, so a failed first attempt is not retried.
        /// </summary>
        private static bool? canProcessRequests;
        private static InteractiveScriptingProvider instance;
        /// <summary>
        /// Set for the duration of ProcessRequest and null otherwise, so handlers can read the
        /// request they are serving.
        /// </summary>
        private static InteractiveScriptingRequest currentRequest;

        /// <summary>
        /// Provides access to probably currently active interactive scripting providers.
        /// </summary>
        public static InteractiveScriptingProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InteractiveScriptingProvider();
                }

                return instance;
            }
        }

        /// <summary>
        /// Provides access to the request already converted to a native format.
        /// </summary>
        public static InteractiveScriptingRequest CurrentRequest
        {
            get { return currentRequest; }
        }

        /// <summary>
        /// Throws the given error message as exception.
        /// </summary>
        public static void Error(string message)
        {
            throw new Exception(message);
        }

        /// <summary>
        /// Informs whether or not the acquisition tab is initialized and ExternalCalls can be handled.
        /// </summary>
        /// <returns><c>true</c> if tab is initialized otherwise <c>false</c>.</returns>        
        public bool CanProcessRequests()
        {
            if (!canProcessRequests.HasValue)
            {
                InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "InitializeAcquisitionTab", null);
                bool success = Instance.ProcessRequest(request);
                // The answer is true only when a handler was found and it returned true. A missing
                // handler, a failing handler (ReturnValue null) or a false result all cache false.
                canProcessRequests = success && request.ReturnValue != null && (bool)request.ReturnValue;
            }

            return canProcessRequests.Value;
        }

        /// <summary>
        /// Processes the given request.
        /// </summary>
        /// <param name="request">The request to process.</param>
        /// <returns><c>true</c> if a handler for the requested function was found; otherwise <c>false</c>.</returns>
        public bool ProcessRequest(InteractiveScriptingRequest request)
        {
            // A null request returns false before CurrentRequest is touched.
            if (request == null)
            {
                return false;
            }

            bool result = false;
            currentRequest = request;

            // Iterate over all wizards fount at subplug-in folder. Following must be fulfilled:
            // * Each wizard has to define the plug-in name of the referenced plug-in in the 
            //   plug-in configuration file! An empty plug-in name will be ignored as well as 
            //   a wrong plug-in name.
            // * The wizard class must implement the proper external call function as defined 
            //   in the interactive scripting interface.
            TypesCollection collection = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(IInteractiveScriptingFunctions));
            foreach (TypeInformation type in collection.Values)
            {
                Type task = Type.GetType(type.TypeName + ", " + type.Assembly);
                // GetMethod finds a public method by exact name only. The first type that has one
                // handles the request, and the search stops.
                MethodInfo info = task.GetMethod(request.Function);

                if (info != null)
                {
                    try
                    {
                        // Invokes the wizard on the UI thread.
                        InvokeRequestThreadSafe(info, request);
                    }
                    catch
                    {
                        // Handler exceptions are swallowed: ReturnValue becomes null, but the
                        // method still reports true because a handler was found.
                        request.ReturnValue = null;
                    }

                    result = true;
                    break;
                }
            }

            currentRequest = null;
            return result;
        }

        private void InvokeRequestThreadSafe(MethodInfo info, InteractiveScriptingRequest request)
        {
            RequestDelegate handleRequest = new RequestDelegate(InvokeRequest);
            // Dispatcher.Invoke is synchronous, so the caller waits until the handler has finished
            // on the UI thread. When called from the UI thread, it runs the handler directly.
            System.Windows.Application.Current.Dispatcher.Invoke(handleRequest, new object[] { info, request });
        }

        private void InvokeRequest(MethodInfo info, InteractiveScriptingRequest request)
        {
            // The null target means handler methods must be static. AdditionalData supplies the
            // arguments, and null calls a parameterless method.
            request.ReturnValue = info.Invoke(null, request.AdditionalData);
        }
    }
}
