/*
 * Hosts ZenService over WCF and logs its lifecycle. Open builds a fresh ServiceHost, hooks logging
 * handlers to every state event, opens it and then attaches one shared error handler to each
 * channel dispatcher; a CommunicationException while opening is logged and the host is aborted.
 * Close closes the current host, aborting it if closing throws, and always clears the Host
 * reference so that the next Open starts from a new instance.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Service
{
	public class ZenServiceHost
	{
		private System.ServiceModel.ServiceHost host;

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ZenServiceHost));

		public System.ServiceModel.ServiceHost Host
		{
			get
			{
				return host;
			}
			private set
			{
				host = value;
			}
		}

		public ZenServiceHost()
		{
			Host = null;
		}

		public void Open()
		{
			Log.Debug("Open()");
			Host = new System.ServiceModel.ServiceHost(typeof(ZenService));
			Host.Closed += Host_Closed;
			Host.Closing += Host_Closing;
			Host.Faulted += Host_Faulted;
			Host.Opened += Host_Opened;
			Host.Opening += Host_Opening;
			Host.UnknownMessageReceived += Host_UnknownMessageReceived;
			// One handler instance is shared by every dispatcher; it keeps no state beyond its
			// static logger.
			ZENServiceErrorHandler errorHandler = new ZENServiceErrorHandler();
			try
			{
				Host.Open();
                // The dispatcher collection is filled while the host opens, so handlers are
                // attached only after Host.Open returns.
                var channels = Host.ChannelDispatchers;
				foreach (ChannelDispatcher dispatcher in channels)
				{
					dispatcher.ErrorHandlers.Add(errorHandler);
				}
			}
			catch (CommunicationException ex)
			{
				Log.ErrorFormat("Open(): Caught an exception: {0}", ex);
				Host.Abort();
			}
		}

		public void Close()
		{
			Log.Debug("Close()");
			if (Host != null)
			{
				try
				{
					Host.Close();
				}
				catch (CommunicationException ex)
				{
					Log.ErrorFormat("Close(): Caught an exception: {0}", ex);
					Host.Abort();
				}
			}
			Host = null;
		}

		private void Host_Closed(object sender, EventArgs e)
		{
			Log.Debug("Host closed.");
		}

		private void Host_Closing(object sender, EventArgs e)
		{
			Log.Debug("Host closing ...");
		}

		private void Host_Faulted(object sender, EventArgs e)
		{
			Log.Debug("Host faulted!");
		}

		private void Host_Opened(object sender, EventArgs e)
		{
			Log.Debug("Host opened.");
		}

		private void Host_Opening(object sender, EventArgs e)
		{
			Log.Debug("Host opening ...");
		}

		private void Host_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
		{
			Log.Error("Unknown message received!");
		}


        private class ZENServiceErrorHandler : IErrorHandler
        {
            private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(ZENServiceErrorHandler));
            public bool HandleError(Exception ex)
            {
                Logger.ErrorFormat("HandleError: {0}", ex.Message);
                // Returning false leaves WCF's default error processing in place; this handler
                // only logs the message.
                return false;
            }

            /// <summary>
            /// Leaving fault untouched lets WCF build its default fault for the client.
            /// </summary>
            public void ProvideFault(Exception ex, MessageVersion version, ref Message fault)
            {
                // do nothing
            }
        }
	}
}
