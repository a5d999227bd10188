/*
 * Tells how an autofocus run ended: whether it found the focus, whether it was canceled, and the
 * error text when it failed.
 */
using System;

namespace Zenlelio.Micro.Devices
{
    public class AutofocusFinishedEventArgs : EventArgs
    {
        public AutofocusFinishedEventArgs(bool focusFound, bool isCanceled, string error)
        {
            this.FocusFound = focusFound;
            this.IsCanceled = isCanceled;
            this.Error = error;
        }

        public bool FocusFound { get; private set; }

        public bool IsCanceled { get; private set; }

        /// <summary>
        /// The reason the autofocus failed; empty when it found the focus.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// What the run recorded (the software autofocus's scores); null when it recorded nothing.
        /// </summary>
        public AutofocusResponse AutofocusResponse { get; set; }
    }
}
