/*
 * Connects COM connection-point notifications from display components to .NET delegates, and
 * declares runtime-callable wrappers for several diagram and display COM classes. Each event
 * provider finds one connection point on the container passed to its constructor, but only when
 * the first handler is added. Every handler added to an event gets its own sink helper, which is
 * advised on that connection point and kept, with its cookie, in a list shared by all events of
 * that provider. When COM calls a method on a sink, the sink invokes only the delegate stored for
 * that method. Removing the last sink releases the connection point, so the next add looks it up
 * again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Reflection;
using System.Threading;

namespace AimFcsDisplay40
{
    
    /// <summary>
    /// Sink object handed to IConnectionPoint.Advise. FHidden hides it in a type library, and
    /// ClassInterfaceType.None exposes only the implemented event interface to COM.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IAimFcsDisplayFitParametersEvents_SinkHelper : _IAimFcsDisplayFitParametersEvents
    {
        /// <summary>
        /// The provider's add accessors set only one of these six delegate fields on each sink. The
        /// others stay null, so the notification methods for other events do nothing on that sink.
        /// </summary>
        public _IAimFcsDisplayFitParametersEvents_FitStartedEventHandler m_FitStartedDelegate;
        public _IAimFcsDisplayFitParametersEvents_WriteToMethodEventHandler m_WriteToMethodDelegate;
        public _IAimFcsDisplayFitParametersEvents_ShowLimitsChangedEventHandler m_ShowLimitsChangedDelegate;
        public _IAimFcsDisplayFitParametersEvents_ButtonStateChangedEventHandler m_ButtonStateChangedDelegate;
        public _IAimFcsDisplayFitParametersEvents_ModelListChangedEventHandler m_ModelListChangedDelegate;
        public _IAimFcsDisplayFitParametersEvents_SelectedModelChangedEventHandler m_SelectedModelChangedDelegate;
        /// <summary>
        /// Cookie returned by Advise for this sink. The provider passes it back to Unadvise when
        /// the handler is removed, so it must stay paired with this very object.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The COM source calls this on every advised sink. The null check means only a sink
        /// created by the FitStarted add accessor forwards the call; sinks made for other events
        /// ignore it.
        /// </summary>
        public void FitStarted()
        {
            if (this.m_FitStartedDelegate != null)
                this.m_FitStartedDelegate();
        }

        /// <summary>
        /// Same pattern as FitStarted: it does nothing unless the WriteToMethod add accessor stored
        /// a delegate on this sink.
        /// </summary>
        public void WriteToMethod()
        {
            if (this.m_WriteToMethodDelegate != null)
                this.m_WriteToMethodDelegate();
        }

        /// <summary>
        /// Does nothing unless this sink was created for ShowLimitsChanged.
        /// </summary>
        public void ShowLimitsChanged()
        {
            if (this.m_ShowLimitsChangedDelegate != null)
                this.m_ShowLimitsChangedDelegate();
        }

        /// <summary>
        /// Does nothing unless this sink was created for ButtonStateChanged.
        /// </summary>
        public void ButtonStateChanged()
        {
            if (this.m_ButtonStateChangedDelegate != null)
                this.m_ButtonStateChangedDelegate();
        }

        /// <summary>
        /// Does nothing unless this sink was created for ModelListChanged.
        /// </summary>
        public void ModelListChanged()
        {
            if (this.m_ModelListChangedDelegate != null)
                this.m_ModelListChangedDelegate();
        }

        /// <summary>
        /// Does nothing unless this sink was created for SelectedModelChanged.
        /// </summary>
        public void SelectedModelChanged()
        {
            if (this.m_SelectedModelChangedDelegate != null)
                this.m_SelectedModelChangedDelegate();
        }

        /// <summary>
        /// Internal, so sinks are made within this assembly, by the event providers here. A new
        /// sink starts with cookie 0 and no delegates; an add accessor fills both in after Advise
        /// succeeds.
        /// </summary>
        internal _IAimFcsDisplayFitParametersEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_FitStartedDelegate = null;
            this.m_WriteToMethodDelegate = null;
            this.m_ShowLimitsChangedDelegate = null;
            this.m_ButtonStateChangedDelegate = null;
            this.m_ModelListChangedDelegate = null;
            this.m_SelectedModelChangedDelegate = null;
        }
    }

    internal sealed partial class _IAimFcsDisplayFitParametersEvents_EventProvider : _IAimFcsDisplayFitParametersEvents_Event, IDisposable
    {
        /// <summary>
        /// Container supplied to the constructor. Only Init reads it, and it is kept after the
        /// connection point is released so a later add can look the point up again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks currently advised, shared by all six events of this provider. It is null before
        /// the first add and again after the last sink is removed, and its Count decides when the
        /// connection point is released.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point found by Init. Null means no sink is advised, and the add accessors use
        /// that to decide whether to call Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the outgoing interface and starts an empty sink list.
        /// Both fields are set together here and cleared together in the remove accessors. Callers
        /// hold the provider's lock when they call this.
        /// </summary>
        private void Init()
        {
            IConnectionPoint pCP = null;
            // The 16 bytes form the interface ID requested from the container. The Guid(byte[])
            // constructor requires exactly 16 bytes.
            Guid riid = new Guid(new byte[]
          {
            (byte) 218,
            (byte) 203,
            (byte) 56,
            (byte) 60,
            (byte) 206,
            (byte) 242,
            (byte) 168,
            (byte) 66,
            (byte) 190,
            (byte) 20,
            (byte) 103,
            (byte) 104,
            (byte) 201,
            (byte) 12,
            (byte) 62,
            (byte) 32
          });
            // IConnectionPointContainer.FindConnectionPoint in
            // System.Runtime.InteropServices.ComTypes returns void, so a failing HRESULT arrives
            // as an exception. In that case neither field is assigned, and the caller's finally
            // block releases the lock.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out pCP);
            this.m_ConnectionPoint = (IConnectionPoint)pCP;
            // A fresh list each time Init runs, so sinks from an earlier, fully released session
            // are never carried over.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each add creates a separate sink and a separate COM connection. Adding the same delegate
        /// twice yields two sinks, so the handler runs twice per notification until it is removed
        /// twice.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_FitStartedEventHandler FitStarted
        {
            add
            {
                // Locks on the provider itself. Add and remove calls for all events of this
                // provider are serialized, so the lazy Init, the Advise call and the list update
                // happen as one step.
                Monitor.Enter((object)this);
                try
                {
                    // Runs on the first add, and again on the first add after the last sink was
                    // removed, because removal resets the connection point to null.
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    // Advise happens before the sink is listed. If Advise throws, the sink is
                    // never added to the list, and remove will not try to unadvise it.
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    parametersEventsSinkHelper.m_FitStartedDelegate = value;
                    // Listing the sink lets remove find it later by comparing delegates and
                    // recover its cookie.
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                // The same lock as add, so a removal cannot interleave with an Init or an Advise
                // in progress.
                Monitor.Enter((object)this);
                try
                {
                    // Null when nothing was ever added or everything was removed. Removing a
                    // handler then does nothing.
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    // Count is captured before any removal and covers sinks of every event of this
                    // provider. This is why removing one event's last handler keeps the connection
                    // point while other events still have handlers.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Delegate.Equals compares target and method, and also the invocation list
                        // for multicast delegates. Only the first matching sink is removed per
                        // call, because both branches below break out of the loop.
                        if (parametersEventsSinkHelper.m_FitStartedDelegate != null && parametersEventsSinkHelper.m_FitStartedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            // Example: with one FitStarted sink and one ModelListChanged sink,
                            // count is 2, so removing FitStarted keeps the connection point. A
                            // later removal of ModelListChanged sees count 1 and falls through to
                            // the release.
                            if (count > 1)
                                break;
                            // The last sink is gone, so the runtime wrapper for the connection
                            // point is released. Nulling both fields makes the next add call Init
                            // again.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        // No match at this index. If no sink matches, the loop ends after count
                        // iterations and leaves everything unchanged.
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Same add and remove scheme as FitStarted, keyed on the WriteToMethod delegate field.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_WriteToMethodEventHandler WriteToMethod
        {
            add
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    // Only this field is set, so this sink reacts solely to WriteToMethod calls.
                    parametersEventsSinkHelper.m_WriteToMethodDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Matches on the WriteToMethod field only, so a delegate also registered
                        // for another event is not removed from that event.
                        if (parametersEventsSinkHelper.m_WriteToMethodDelegate != null && parametersEventsSinkHelper.m_WriteToMethodDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            // Keeps the connection point while any other sink, of any event, was
                            // listed before this removal.
                            if (count > 1)
                                break;
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the ShowLimitsChanged delegate field.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_ShowLimitsChangedEventHandler ShowLimitsChanged
        {
            add
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    // Only this field is set, so this sink reacts solely to ShowLimitsChanged
                    // calls.
                    parametersEventsSinkHelper.m_ShowLimitsChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Matches on the ShowLimitsChanged field only.
                        if (parametersEventsSinkHelper.m_ShowLimitsChangedDelegate != null && parametersEventsSinkHelper.m_ShowLimitsChangedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            if (count > 1)
                                break;
                            // Reached only when this was the single listed sink.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the ButtonStateChanged delegate field.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_ButtonStateChangedEventHandler ButtonStateChanged
        {
            add
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    // Only this field is set, so this sink reacts solely to ButtonStateChanged
                    // calls.
                    parametersEventsSinkHelper.m_ButtonStateChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Matches on the ButtonStateChanged field only.
                        if (parametersEventsSinkHelper.m_ButtonStateChangedDelegate != null && parametersEventsSinkHelper.m_ButtonStateChangedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            if (count > 1)
                                break;
                            // Reached only when this was the single listed sink.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the ModelListChanged delegate field.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_ModelListChangedEventHandler ModelListChanged
        {
            add
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    // Only this field is set, so this sink reacts solely to ModelListChanged
                    // calls.
                    parametersEventsSinkHelper.m_ModelListChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Matches on the ModelListChanged field only.
                        if (parametersEventsSinkHelper.m_ModelListChangedDelegate != null && parametersEventsSinkHelper.m_ModelListChangedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            if (count > 1)
                                break;
                            // Reached only when this was the single listed sink.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Same scheme, keyed on the SelectedModelChanged delegate field.
        /// </summary>
        public event _IAimFcsDisplayFitParametersEvents_SelectedModelChangedEventHandler SelectedModelChanged
        {
            add
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = new _IAimFcsDisplayFitParametersEvents_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise((object)parametersEventsSinkHelper, out pdwCookie);
                    parametersEventsSinkHelper.m_dwCookie = pdwCookie;
                    // Only this field is set, so this sink reacts solely to SelectedModelChanged
                    // calls.
                    parametersEventsSinkHelper.m_SelectedModelChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)parametersEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayFitParametersEvents_SinkHelper parametersEventsSinkHelper = (_IAimFcsDisplayFitParametersEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Matches on the SelectedModelChanged field only.
                        if (parametersEventsSinkHelper.m_SelectedModelChangedDelegate != null && parametersEventsSinkHelper.m_SelectedModelChangedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(parametersEventsSinkHelper.m_dwCookie);
                            if (count > 1)
                                break;
                            // Reached only when this was the single listed sink.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Only stores the container. The cast throws InvalidCastException if the object does not
        /// support IConnectionPointContainer, and no connection point is looked up until the first
        /// handler is added.
        /// </summary>
        public _IAimFcsDisplayFitParametersEvents_EventProvider(object connectionPointContainer_in)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer_in;
        }

        /// <summary>
        /// Calls Finalize through reflection, which dispatches to the most derived override.
        /// SuppressFinalize then keeps the garbage collector from finalizing the object a second
        /// time.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize((object)this);
        }
    }

    /// <summary>
    /// Sink for the table's single Changed notification, advised by the table event provider.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IAimFcsDisplayTableEvents_SinkHelper : _IAimFcsDisplayTableEvents
    {
        /// <summary>
        /// Set by the Changed add accessor after Advise. It stays null only if a null handler was
        /// added.
        /// </summary>
        public _IAimFcsDisplayTableEvents_ChangedEventHandler m_ChangedDelegate;
        /// <summary>
        /// Cookie from Advise, passed back to Unadvise when the matching handler is removed.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Called by the COM source for each advised sink. Each sink forwards the call to its own
        /// delegate.
        /// </summary>
        public void Changed()
        {
            if (this.m_ChangedDelegate != null)
                this.m_ChangedDelegate();
        }

        /// <summary>
        /// Internal, so only this assembly creates table sinks.
        /// </summary>
        internal _IAimFcsDisplayTableEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ChangedDelegate = null;
        }
    }

    internal sealed partial class _IAimFcsDisplayTableEvents_EventProvider :
      _IAimFcsDisplayTableEvents_Event,
      IDisposable
    {
        /// <summary>
        /// Container from the constructor. It is kept across releases so Init can run again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Table sinks currently advised. It is null before the first add and after the last
        /// removal.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null whenever no sink is advised. Add accessors call Init in that case.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Same lookup as the fit-parameter provider, but for the table's outgoing interface, again
        /// creating a fresh empty list.
        /// </summary>
        private void Init()
        {
            IConnectionPoint pCP = null;
            // Interface ID of the table event interface, given as 16 bytes.
            Guid riid = new Guid(new byte[]
        {
          (byte) 235,
          (byte) 88,
          (byte) 113,
          (byte) 221,
          (byte) 33,
          (byte) 53,
          (byte) 23,
          (byte) 73,
          (byte) 158,
          (byte) 182,
          (byte) 34,
          (byte) 251,
          (byte) 86,
          (byte) 212,
          (byte) 75,
          (byte) 182
        });
            // A failing lookup throws, leaving both fields unassigned for the next attempt.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out pCP);
            this.m_ConnectionPoint = (IConnectionPoint)pCP;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Only one event exists here, so every listed sink belongs to Changed, and count is the
        /// number of Changed handlers.
        /// </summary>
        public event _IAimFcsDisplayTableEvents_ChangedEventHandler Changed
        {
            add
            {
                // Serializes this event's add and remove on the provider instance.
                Monitor.Enter((object)this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _IAimFcsDisplayTableEvents_SinkHelper displayTableEventsSinkHelper = new _IAimFcsDisplayTableEvents_SinkHelper();
                    int pdwCookie = 0;
                    // Each handler gets its own connection and cookie, so duplicate handlers fire
                    // once per registration.
                    this.m_ConnectionPoint.Advise((object)displayTableEventsSinkHelper, out pdwCookie);
                    displayTableEventsSinkHelper.m_dwCookie = pdwCookie;
                    displayTableEventsSinkHelper.m_ChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add((object)displayTableEventsSinkHelper);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
            remove
            {
                Monitor.Enter((object)this);
                try
                {
                    // Nothing is registered, so removal returns without touching COM.
                    if (this.m_aEventSinkHelpers == null)
                        return;
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 >= count)
                        return;
                    do
                    {
                        _IAimFcsDisplayTableEvents_SinkHelper displayTableEventsSinkHelper = (_IAimFcsDisplayTableEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // The first sink whose delegate equals the removed one is unadvised. A
                        // delegate that is not registered leaves the list unchanged.
                        if (displayTableEventsSinkHelper.m_ChangedDelegate != null && displayTableEventsSinkHelper.m_ChangedDelegate.Equals((object)value))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(displayTableEventsSinkHelper.m_dwCookie);
                            // Example: with two Changed handlers, count is 2, so removing one
                            // keeps the connection point. Removing the other then sees count 1 and
                            // releases it.
                            if (count > 1)
                                break;
                            // The last handler is gone, so the connection point is released and
                            // both fields reset, making the next add run Init.
                            Marshal.ReleaseComObject((object)this.m_ConnectionPoint);
                            this.m_ConnectionPoint = (IConnectionPoint)null;
                            this.m_aEventSinkHelpers = (ArrayList)null;
                            break;
                        }
                        ++index;
                    }
                    while (index < count);
                }
                finally
                {
                    Monitor.Exit((object)this);
                }
            }
        }

        /// <summary>
        /// Only stores the container. The cast throws if the object does not support
        /// IConnectionPointContainer.
        /// </summary>
        public _IAimFcsDisplayTableEvents_EventProvider(object connectionPointContainer_in)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer_in;
        }

        /// <summary>
        /// Same reflective Finalize call followed by SuppressFinalize as in the fit-parameter
        /// provider.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize((object)this);
        }
    }

    /// <summary>
    /// ComImport wrapper: creating it with new makes the runtime instantiate the COM class whose
    /// CLSID is in the Guid attribute. The extern members are forwarded by the runtime to that
    /// object, and this class exposes only the four window members.
    /// </summary>
    [Guid("AE81F397-D8A1-49F0-9B2C-32D93ED1EB7B")]
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class AimFcsDisplayCoincidenceDiagramClass :
      IAimFcsDisplayCoincidenceDiagram,
      AimFcsDisplayCoincidenceDiagram
    {
        /// <summary>
        /// Dispatch ID 10 is used for Create on every wrapper class here. The parent window handle
        /// is passed as a 32-bit int.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Create([In] int ParentWindowHandle);

        /// <summary>
        /// Returns the component's window handle as a 32-bit int.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int GetWindowHandle();

        /// <summary>
        /// Takes position and size as four ints, in the order left, top, width, height.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Move([In] int Left, [In] int Top, [In] int Width, [In] int Height);

        /// <summary>
        /// The flag is passed straight through to the COM method with dispatch ID 13.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(13)]
        public virtual extern void Show([In] bool Show);
    }

    /// <summary>
    /// Wrapper with the same four window members and dispatch IDs as the coincidence diagram, plus
    /// text export, device drawing and two colour properties under IDs 14 to 18.
    /// </summary>
    [Guid("1E135CC3-FCF0-42DE-A02C-FD2E0607A99D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class AimFcsDisplayCorrelationDiagramClass :
      IAimFcsDisplayCorrelationDiagram,
      AimFcsDisplayCorrelationDiagram
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(10)]
        public virtual extern void Create([In] int ParentWindowHandle);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int GetWindowHandle();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Move([In] int Left, [In] int Top, [In] int Width, [In] int Height);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(13)]
        public virtual extern void Show([In] bool Show);

        /// <summary>
        /// Takes no arguments and returns nothing; its effect is entirely on the COM side.
        /// </summary>
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void TextToClipboard();

        /// <summary>
        /// Takes no arguments and returns nothing; any file choice is left to the COM object.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void TextToFile();

        /// <summary>
        /// Draws into the given destination inside the rectangle given by the four ints. The three
        /// doubles and the Fill flag are passed through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(16)]
        public virtual extern void DrawToDevice(
          [In] int Destination,
          [In] int Left,
          [In] int Top,
          [In] int Width,
          [In] int Height,
          [In] double TextFactor,
          [In] double LineFactor,
          [In] double MarkerTextFactor,
          [In] bool Fill);

        /// <summary>
        /// A uint read and written through dispatch ID 17. Both accessors are runtime-forwarded
        /// calls to the COM object.
        /// </summary>
        [DispId(17)]
        public virtual extern uint BackgroundColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

        /// <summary>
        /// A uint under dispatch ID 18, read and written the same way as BackgroundColor.
        /// </summary>
        [DispId(18)]
        public virtual extern uint ScaleAxisColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
    }

    /// <summary>
    /// Wrapper with the same member set and dispatch IDs as the correlation diagram, but for a
    /// different CLSID.
    /// </summary>
    [Guid("041F63E2-F4DC-4FD6-BF29-E6EE922006C6")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class AimFcsDisplayCountRateDiagramClass :
      IAimFcsDisplayCountRateDiagram,
      AimFcsDisplayCountRateDiagram
    {
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Create([In] int ParentWindowHandle);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int GetWindowHandle();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(12)]
        public virtual extern void Move([In] int Left, [In] int Top, [In] int Width, [In] int Height);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Show([In] bool Show);

        /// <summary>
        /// Same dispatch ID as the correlation diagram's TextToClipboard, so one calling pattern
        /// serves both classes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(14)]
        public virtual extern void TextToClipboard();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern void TextToFile();

        /// <summary>
        /// Same nine-parameter signature and dispatch ID 16 as the other diagram classes that
        /// expose drawing.
        /// </summary>
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void DrawToDevice(
          [In] int Destination,
          [In] int Left,
          [In] int Top,
          [In] int Width,
          [In] int Height,
          [In] double TextFactor,
          [In] double LineFactor,
          [In] double MarkerTextFactor,
          [In] bool Fill);

        /// <summary>
        /// Colour property under dispatch ID 17, as in the other diagrams that have it.
        /// </summary>
        [DispId(17)]
        public virtual extern uint BackgroundColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

        [DispId(18)]
        public virtual extern uint ScaleAxisColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
    }

    /// <summary>
    /// Wrapper exposing only the four window members, like the coincidence diagram, under its own
    /// CLSID.
    /// </summary>
    [Guid("6618F90C-93CB-4E24-AFBB-428E9819DD87")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class AimFcsDisplayCountrateDisplayClass :
      IAimFcsDisplayCountrateDisplay,
      AimFcsDisplayCountrateDisplay
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(10)]
        public virtual extern void Create([In] int ParentWindowHandle);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(11)]
        public virtual extern int GetWindowHandle();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Move([In] int Left, [In] int Top, [In] int Width, [In] int Height);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(13)]
        public virtual extern void Show([In] bool Show);
    }

    /// <summary>
    /// Wrapper with the full diagram member set (window control, text export, drawing and two
    /// colour properties) under its own CLSID.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5A300732-27D1-484D-9C29-039677360959")]
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class AimFcsDisplayFitDiagramClass :
      IAimFcsDisplayFitDiagram,
      AimFcsDisplayFitDiagram
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(10)]
        public virtual extern void Create([In] int ParentWindowHandle);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(11)]
        public virtual extern int GetWindowHandle();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Move([In] int Left, [In] int Top, [In] int Width, [In] int Height);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Show([In] bool Show);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void TextToClipboard();

        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void TextToFile();

        /// <summary>
        /// Destination and rectangle are ints, scale factors are doubles, and Fill is a bool, all
        /// passed through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(16)]
        public virtual extern void DrawToDevice(
          [In] int Destination,
          [In] int Left,
          [In] int Top,
          [In] int Width,
          [In] int Height,
          [In] double TextFactor,
          [In] double LineFactor,
          [In] double MarkerTextFactor,
          [In] bool Fill);

        /// <summary>
        /// A uint background colour value forwarded to the COM object under dispatch ID 17.
        /// </summary>
        [DispId(17)]
        public virtual extern uint BackgroundColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

        /// <summary>
        /// A uint axis colour value forwarded to the COM object under dispatch ID 18.
        /// </summary>
        [DispId(18)]
        public virtual extern uint ScaleAxisColor { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
    }
}
