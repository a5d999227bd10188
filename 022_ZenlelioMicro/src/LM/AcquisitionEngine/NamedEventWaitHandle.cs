/*
 * Wraps a named operating-system event so that separate processes can signal one another through a
 * shared name. A caller sets the name with SetName while nothing is open, then calls OpenOrCreate.
 * OpenOrCreate opens an existing event, or creates one that everyone may set and wait on when none
 * exists, or rewrites the access list when the current user is refused. Set, Reset and WaitOne
 * forward to the open handle and return false whenever no handle is open. Close releases the
 * handle so the name may be changed again.
 */
using System;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class NamedEventWaitHandle
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(NamedEventWaitHandle));
        public string Name { get; private set; }

        /// <summary>
        /// Null until OpenOrCreate succeeds and again after a successful Close; every other member
        /// checks IsOpen before touching it.
        /// </summary>
        public EventWaitHandle Handle { get; private set; }
        /// <summary>
        /// Receives from the event constructor whether this process created the event; only the
        /// create path assigns it.
        /// </summary>
        private bool createdByMe;

        public NamedEventWaitHandle()
        {
            //Set the default as empty name and no handle
            Name = string.Empty;
            Handle = null;
        }

        /// <summary>
        /// Open means a handle object exists and it exposes a SafeWaitHandle.
        /// </summary>
        public bool IsOpen()
        {
            if (Handle != null)
            {
                if (Handle.SafeWaitHandle != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renaming is refused while open, because the handle would keep pointing at the event of
        /// the old name; a null or empty name is accepted here and only rejected later by
        /// OpenOrCreate.
        /// </summary>
        public bool SetName(string eventWaitHandleName)
        {
            if (IsOpen())
            {
                Log.Warn("NamedEventHandle.SetName(): change name of open event not allowed!");
                return false;
            }
            Name = eventWaitHandleName;
            return true;
        }

        public void Close()
        {
            if (IsOpen())
            {
                try
                {
                    Handle.Close();
                    // Cleared only after Close returns without error; if Close throws, the warning
                    // is logged and Handle stays as it was.
                    Handle = null;
                }
                catch (Exception ex)
                {
                    Log.Warn("NamedEventHandle.Close(): " + ex.ToString());
                }
            }
        }

        public bool OpenOrCreate(bool initialState, EventResetMode mode)
        {
            if (String.IsNullOrEmpty(Name))
            {
                Log.ErrorFormat("NamedEventHandle.OpenOrCreate(): empty names are not allowed!");
                return false;
            }

            // Reopening under the same instance releases any earlier handle first.
            if (IsOpen())
            {
                Close();
            }
            try
            {
                //try to find an existing event object
                Handle = EventWaitHandle.OpenExisting(Name);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                //we expect this exception, if no event exists
                Log.Debug("NamedEventHandle.OpenOrCreate(): Named event does not exist. Try to create it.");
                try
                {
                    //now try to create it.
                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    // Grants everyone Modify and Synchronize, the rights that OpenExisting with
                    // only a name requests, so processes running under other accounts can open,
                    // set, reset and wait on the event.
                    EventWaitHandleAccessRule allowEveryoneRule = new EventWaitHandleAccessRule(sid, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
                    securitySettings.AddAccessRule(allowEveryoneRule);

                    // Another process may create the same name between the failed open and this
                    // call; the constructor then opens that event and createdByMe comes back
                    // false.
                    Handle = new EventWaitHandle(initialState, mode, Name, out createdByMe, securitySettings);
                }
                catch (Exception ex)
                {
                    Log.Warn("NamedEventHandle.OpenOrCreate(): failed to create new event with exception: " + ex.ToString());
                    return false;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                try
                {
                    //if the event exists, try to change its access rules to avoid #16383
                    Log.WarnFormat("NamedEventHandle.OpenOrCreate(): Unauthorized access: {0}", ex.Message);
                    Handle = EventWaitHandle.OpenExisting(Name, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
                    EventWaitHandleSecurity securitySettings = Handle.GetAccessControl();

                    string accessPrincipalName = Environment.UserDomainName + "\\" + Environment.UserName;
                    // remove explicit deny rule for the user
                    var denyRule = new EventWaitHandleAccessRule(accessPrincipalName, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    // RemoveAccessRule only removes a rule matching this principal, these rights
                    // and Deny; it has no effect when no such rule exists.
                    securitySettings.RemoveAccessRule(denyRule);
                    //set reset and synchronize permission for the current user
                    var allowRule = new EventWaitHandleAccessRule(accessPrincipalName, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    securitySettings.AddAccessRule(allowRule);

                    //apply the new rules
                    Handle.SetAccessControl(securitySettings);
                    Log.Debug("NamedEventHandle.OpenOrCreate(): Updated event security.");
                    //...and try to open the object again...
                    Handle.Close();
                    Handle = null;
                    Handle = EventWaitHandle.OpenExisting(Name);
                }
                catch (Exception exc)
                {
                    Log.Warn("NamedEventHandle.OpenOrCreate(): failed to change security of existing event! Exception: " + exc.ToString());
                    if (Handle != null)
                    {
                        Handle.Close();
                        Handle = null;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any other failure of the first open reports false without a retry.
                Log.Warn("NamedEventHandle.OpenOrCreate(): unknown exception: " + ex.ToString());
                return false;
            }
            return true;
        }

        public bool Set()
        {
            return IsOpen() && Handle.Set();
        }

        public bool Reset()
        {
            return IsOpen() && Handle.Reset();
        }

        public bool WaitOne(int millisecondsTimeout)
        {
            // False covers both a closed wrapper and a timeout, so callers cannot tell these apart
            // from the result alone.
            return IsOpen() && Handle.WaitOne(millisecondsTimeout);
        }
    }
}
