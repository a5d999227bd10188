/*
 * Defines the exception for a module that fails to load, plus a variant that also carries a second
 * exception raised while the first was being handled. It also keeps a process-wide stack of
 * cleanup handlers. Handlers are pushed through AddHandler on the single ModuleUninitializer
 * instance, and all of them are invoked under one lock when the application domain unloads or the
 * process exits.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace f
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Message text for the case where handling the primary failure raised a further exception.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public ModuleLoadException( String message, Exception innerException )
            : base( message, innerException )
        {
        }

        public ModuleLoadException( String message )
            : base( message )
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Kept apart from InnerException, which holds the primary exception.
        /// </summary>
        Exception _nestedException;

        private const string formatString = "\n" +
                            "{0}: {1}\n" +
                            "--- Start of primary exception ---\n" +
                            "{2}\n" +
                            "--- End of primary exception ---\n" +
                            "\n" +
                            "--- Start of nested exception ---\n" +
                            "{3}\n" +
                            "--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // The key must match the one GetObjectData writes, or a deserialized instance loses
            // its nested exception.
            this.NestedException = (Exception)info.GetValue( "NestedException", typeof( Exception ) );
        }

        public ModuleLoadExceptionHandlerException( String message, Exception innerException, Exception nestedException )
            : base( message, innerException )
        {
            this.NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return this._nestedException;
            }
            set
            {
                this._nestedException = value;
            }
        }

        public override string ToString()
        {
            string nestedText;
            string innerText;
            if ( this.InnerException != null )
            {
                innerText = this.InnerException.ToString();
            }
            else
            {
                innerText = String.Empty;
            }
            if ( this.NestedException != null )
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = String.Empty;
            }
            // A null message, inner text or nested text becomes an empty string, so the format
            // always gets four strings to fill in; argument 0 is the runtime type, which prints as
            // its full name.
            return String.Format( formatString, new object[] { this.GetType(), ( this.Message == null ) ? String.Empty : this.Message, ( innerText == null ) ? String.Empty : innerText, ( nestedText == null ) ? String.Empty : nestedText } );
        }

        [SecurityCritical]
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            // Stored with the declared type Exception so that the serialization constructor can
            // read it back under the same key.
            info.AddValue( "NestedException", this._nestedException, typeof( Exception ) );
        }
    }

    internal class ModuleUninitializer : Stack
    {
        static object _lock = new object();
        /// <summary>
        /// Created by the static initializer, which also runs the constructor's event subscription;
        /// the private constructor leaves this as the instance that handlers are added to.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [SecuritySafeCritical]
        internal void AddHandler( EventHandler handler )
        {
            bool lockTaken = false;
            // Together with the try/finally this sets up a constrained execution region, and
            // Monitor.Enter with lockTaken lets the finally block release the lock only when it
            // was really acquired, even if acquiring is interrupted.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter( _lock, ref lockTaken );
                // The handler is prepared now, so that it can run from the unload path without
                // being compiled there.
                RuntimeHelpers.PrepareDelegate( handler );
                this.Push( handler );
            }
            finally
            {
                if ( lockTaken )
                {
                    Monitor.Exit( _lock );
                }
            }
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler callback = new EventHandler( this.SingletonDomainUnload );
            AppDomain.CurrentDomain.DomainUnload += callback;
            // The same callback is attached to both events, and each event that fires runs every
            // pushed handler, since the stack is enumerated, not emptied.
            AppDomain.CurrentDomain.ProcessExit += callback;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload( Object source, EventArgs arguments )
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter( _lock, ref lockTaken );
                // A Stack enumerates from the most recent push, so handlers run in reverse order
                // of registration; holding the lock keeps AddHandler from changing the stack
                // during the loop.
                foreach ( EventHandler handler in this )
                {
                    handler( source, arguments );
                }
            }
            finally
            {
                if ( lockTaken )
                {
                    Monitor.Exit( _lock );
                }
            }
        }
    }
}
