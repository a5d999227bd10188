/*
 * Base for device actions: holds a name, the set of hardware component ids the action touches, an
 * optional timeout and a manual-reset event used to signal completion. Perform, Interrupt,
 * BuildActionProtocol and TextualDescription throw unless a subclass overrides them, and Minimize
 * and Compress do nothing by default. Dispose releases the event once, following the standard
 * pattern with a finalizer.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;


namespace Zenlelio.Micro.Hardware
{
    public class ActionBase : System.IDisposable
	{
		protected ActionBase()
		{
		}

		~ActionBase()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal.
			Dispose(false);
		}

		/// <summary>
		/// Null after Dispose, because disposal releases the event and clears the field.
		/// </summary>
		public System.Threading.ManualResetEvent Handle
		{
			get { return this.waitHandle; }
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The live set is returned, so callers and subclasses fill it directly.
		/// </summary>
		public HashSet<string> HardwareComponentIds
		{
			get { return this.componentIds; }
		}

		public int Timeout
		{
			get { return this.timeout; }
			protected set { this.timeout = value; }
		}

		public bool IsTimeoutAvailable
		{
			get { return this.isTimeoutAvailable; }
			protected set { this.isTimeoutAvailable = value; }
		}

		/// <summary>
		/// These wrappers call the event directly, so they throw after disposal, once the field is
		/// null.
		/// </summary>
		public virtual void SetWaitHandle()
		{
			this.waitHandle.Set();
		}

		public virtual void ResetWaitHandle()
		{
			this.waitHandle.Reset();
		}

		/// <summary>
		/// Waits with no time limit until SetWaitHandle is called; the Timeout property plays no
		/// part here.
		/// </summary>
		public virtual bool WaitOne()
		{
			return this.waitHandle.WaitOne();
		}

		public virtual void Minimize()
		{
		}

		public virtual void Compress()
		{
		}

		/// <summary>
		/// By default returns the same live set as HardwareComponentIds; overrides such as
		/// ActionAsync's rebuild it from a wrapped action.
		/// </summary>
		public virtual HashSet<string> CollectComponentIds()
		{
			return this.componentIds;
		}

		public virtual bool Perform(ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest)
		{
			throw new System.NotImplementedException();
		}

		public virtual void Interrupt(string componentId)
		{
			throw new System.NotImplementedException();
		}

		public virtual ActionManager.ActionProtocolEntry BuildActionProtocol(ParameterCollectionGroup parameterGroup)
		{
			throw new System.NotImplementedException();
		}
        
		/// <summary>
		/// Writes a separator, then each description line at debug level; it throws for a type that
		/// does not override TextualDescription.
		/// </summary>
		public void LogTextualDescription()
		{
			Log.Debug("-------- Action ----------------------------");
			foreach (string s in TextualDescription())
			{
				Log.Debug(s);
			}
		}

		public virtual List<string> TextualDescription()
		{
			throw new System.NotImplementedException();
		}

		public void Dispose()
		{
			// Do not change this code. Put clean-up code in Dispose(bool disposing) below.
			Dispose(true);
			// Prevent finalizer from running - it's not necessary since Dispose() has been called.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		///		Dispose method
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Check that the object has been disposed or not
			if (!this.disposed)
			{
				// Dispose all managed resources
				if (disposing)
				{
					// Only the managed event needs releasing; the finalizer path passes false and
					// skips it.
					if (this.waitHandle != null)
					{
						this.waitHandle.Dispose();
						this.waitHandle = null;
					}
				}
	
				// Release unmanaged resources. If disposing is false,
				// only the following code is executed.

				// Finally, set flag
				this.disposed = true;

			} // if (!this.disposed)
 		} // Dispose()


        private readonly HashSet<string> componentIds = new HashSet<string>();

        private string name = string.Empty;

        private bool disposed;

        private int timeout;

        private bool isTimeoutAvailable;

        private System.Threading.ManualResetEvent waitHandle = new System.Threading.ManualResetEvent(false);

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ActionBase));
    }
}
