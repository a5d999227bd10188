/*
 * Carries an exception raised during push notification processing, together with an IsHandled flag
 * that subscribers can set.
 */
using System;

namespace Zenlelio.Micro.TaskManagement
{
    public class PushNotificationUnhandledExceptionEventArgs : EventArgs
    {
        public PushNotificationUnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception
        {
            get;
        }

        public bool IsHandled
        {
            get;
            set;
        }
    }
}
