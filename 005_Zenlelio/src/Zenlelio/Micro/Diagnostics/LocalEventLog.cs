namespace Zenlelio.Micro.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// The local event log class.
	/// </summary>
	public class LocalEventLog
	{
		/// <summary>
		/// A Capacity constant
		/// </summary>
		private const int UserInformationCapacity = 300;

		/// <summary>
		/// Collection of event log entries 
		/// </summary>
		private readonly List<LocalEventLogEntry> items = new List<LocalEventLogEntry>();

		/// <summary>
		/// Collection of user information
		/// </summary>
		private readonly List<UserInformation> userInformationItems = new List<UserInformation>();

		/// <summary>
		/// The sync object.
		/// </summary>
		private readonly object syncObject = new object();

		/// <summary>
		/// The user info sync object.
		/// </summary>
		private readonly object userInfoSyncObject = new object();

		/// <summary>
		/// The capacity. (default 1000)
		/// </summary>
		private int capacity = 1000;

		/// <summary>
		/// Must be incremented only from inside lock(syncObject) block
		/// </summary>
		private int lockRecursion = 0;

		/// <summary>
		/// The local event log.
		/// </summary>
		private LocalEventLog()
		{ }

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static LocalEventLog Instance
		{
			get
			{
				// The Lazy field is initialized on first use, so this getter builds the shared log
				// on first call, and builds it once even when several threads race here.
				return Lazy.Value;
			}
		}

		/// <summary>
		/// Keep the Logger instance
		/// </summary>
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LocalEventLog));

		/// <summary>
		/// The lazy.
		/// </summary>
		private static readonly Lazy<LocalEventLog> Lazy = new Lazy<LocalEventLog>(() => new LocalEventLog());

		/// <summary>
		/// Gets the items.
		/// </summary>
		public ReadOnlyCollection<LocalEventLogEntry> Items
		{
			get
			{
				// The view wraps the live list and is not a snapshot, so readers can see later
				// adds and removals and are not guarded by syncObject; use CreateItemsSnapshot for
				// a stable copy.
				return new ReadOnlyCollection<LocalEventLogEntry>(this.items);
			}
		}

		/// <summary>
		/// Gets the user information items.
		/// </summary>
		public ReadOnlyCollection<UserInformation> UserInformationItems
		{
			get
			{
				// The view wraps the live list and is not locked, so it can change while being
				// read; use CreateUserInformationItemsSnapshot for a stable copy.
				return new ReadOnlyCollection<UserInformation>(this.userInformationItems);
			}
		}

		/// <summary>
		/// Gets or sets whether tracer is redirected to Event Log or not.
		/// </summary>
		public bool RedirectTracer { get; set; }

		/// <summary>
		/// Gets or sets the capacity.
		/// </summary>
		public int Capacity
		{
			get
			{
				return this.capacity;
			}

			set
			{
				// No range check is done and no trimming happens here; a smaller capacity takes
				// effect on the next Add, which drops the oldest entries down to the new limit.
				this.capacity = value;
			}
		}

		/// <summary>
		/// Create new instance of event log
		/// </summary>
		public static LocalEventLog CreateNew()
		{
			// Gives a separate log that shares nothing with Instance except the static logger.
			return new LocalEventLog();
		}

		/// <summary>
		/// Adds the specified event type.
		/// </summary>
		/// <param name="eventType">Type of the event.</param>
		/// <param name="message">The message.</param>
		public void Add(LocalEventType eventType, string message)
		{
			this.Add(eventType, message, null, null, true);
		}

		/// <summary>
		/// Adds the specified event type.
		/// </summary>
		/// <param name="eventType">Type of the event.</param>
		/// <param name="message">The message.</param>
		/// <param name="parameters">The parameters.</param>
		public void Add(LocalEventType eventType, string message, object[] parameters)
		{
			this.Add(eventType, message, parameters, null, true);
		}

		/// <summary>
		/// Adds the specified event type.
		/// </summary>
		/// <param name="eventType">Type of the event.</param>
		/// <param name="exception">The exception.</param>
		public void Add(LocalEventType eventType, Exception exception)
		{
			// exception must not be null, because its Message is read before the call.
			this.Add(eventType, exception.Message, null, exception, true);
		}

		/// <summary>
		/// Add a user information and store it
		/// </summary>
		/// <param name="userInfo">
		/// User information to choose
		/// </param>
		public void Add(UserInformation userInfo)
		{
			if (userInfo == null)
			{
				return;
			}

			lock (this.userInfoSyncObject)
			{
				// - store it with limited capacity
				if (this.userInformationItems.Count >= UserInformationCapacity)
				{
					// Oldest-first eviction keeps at most 300 entries. For example, the 301st Add
					// drops the entry added first.
					this.userInformationItems.RemoveAt(0);
				}

				this.userInformationItems.Add(userInfo);

				// - log it
				// write to log file, too
				var localEventLogType = LocalEventType.Info;

				// This call runs while userInfoSyncObject is held, so it must not call back into
				// paths that wait for that lock on another thread.
				userInfo.WriteToLogFile();

				// - And to local log
				bool logMessage = true;
				switch (userInfo.MessageType)
				{
					case UserInformationType.Error:
						localEventLogType = LocalEventType.Error;
						break;
					case UserInformationType.Warning:
						localEventLogType = LocalEventType.Warning;
						break;
					case UserInformationType.Info:
					case UserInformationType.ImportantInfo:
						break;
					default:
						// Message types not listed, such as Choice, are stored and written to file
						// but not added to the event items.
						logMessage = false;
						break;
				}

                if (logMessage)
				{
					// The nested Add takes syncObject while userInfoSyncObject is still held, so
					// code must never take these locks in the opposite order.
					this.Add(localEventLogType, userInfo.Message);
				}
			}
		}

		/// <summary>
		/// Remove a specific user information from the list.
		/// Tyically processed for disposing of object when its ref is released.
		/// </summary>
		public void Remove(UserInformation userInfo)
		{
			// Only Choice entries are removed; any other type stays in the list until capacity
			// eviction. userInfo must not be null, because MessageType is read before any check.
			if (userInfo.MessageType !=  UserInformationType.Choice)
			{
				return;
			}

			lock (this.userInfoSyncObject)
			{
				this.userInformationItems.Remove(userInfo);
			}
		}

		/// <summary>
		/// Remove a specific entry
		/// </summary>
		/// <param name="entry">
		/// The entry to remove.
		/// </param>
		public void Remove(LocalEventLogEntry entry)
		{
			lock (this.syncObject)
			{
				this.items.Remove(entry);
			}
		}

		/// <summary>Clears Items</summary>
		public void ClearItems()
		{
			lock (this.syncObject)
			{
				this.items.Clear();
			}
		}

		/// <summary>
		/// Create snapshot of all logged items in a single array
		/// </summary>
		public LocalEventLogEntry[] CreateItemsSnapshot()
		{
			lock (this.syncObject)
			{
				// The copy is made under the lock, so it is consistent with concurrent Add and
				// Remove calls.
				return this.Items.ToArray();
			}
		}

		/// <summary>
		/// Create snapshot of all logged items in a single array
		/// </summary>
		public UserInformation[] CreateUserInformationItemsSnapshot()
		{
			lock (this.userInfoSyncObject)
			{
				return this.userInformationItems.ToArray();
			}
		}

		/// <summary>
		/// Adds the specified event type.
		/// </summary>
		/// <param name="eventType">Type of the event.</param>
		/// <param name="text">The text.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="exception">The exception.</param>
		public void Add(LocalEventType eventType, string text, object[] parameters, Exception exception, bool log4Net)
		{
			lock (this.syncObject)
			{
				try
				{
					// Monitor locks are re-entrant, so a call that comes back into Add on the same
					// thread, for example through the logger, gets past the lock. The counter
					// stops that second entry from logging or storing. The finally block still
					// decrements, so the count goes back to its earlier value.
					if (Interlocked.Increment(ref this.lockRecursion) > 1)
					{
						return;
					}

					if (log4Net)
					{
						var message = text;
							
						if (exception != null)
						{
							// Only the log4net text carries the exception; the stored entry keeps
							// the plain text and drops the exception.
							message = text + "\nDetails: " + exception;
						}

						switch (eventType)
						{
							case LocalEventType.Error:
								Log.Error(message);
								break;
							case LocalEventType.Warning:
								Log.Warn(message);
								break;
							case LocalEventType.Info:
								Log.Info(message);
								break;
							case LocalEventType.Trace:
								Log.Debug(message);
								break;
						}
					}

					while (this.items.Count > 0 && this.items.Count >= this.Capacity)
					{
						// Drops the oldest entries until there is room for one more under
						// Capacity.
						this.items.RemoveAt(0);
					}

					this.items.Add(new LocalEventLogEntry(eventType, text, parameters));
				}
				finally
				{
					Interlocked.Decrement(ref this.lockRecursion);
				}
			}
		}
	}
}
