/*
 * Turns native wide-character strings into managed strings and releases objects tied to a
 * marshaling context. marshal_context keeps a list of objects that it disposes when the context
 * itself is disposed. MarshalContextHolder wraps one context and passes its own Dispose on to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace msclr
{
    namespace interop
    {
        class context_node_base
        {
            public context_node_base()
            {
            }

            /// <summary>
            /// This static flag is true for every context node type and is never changed in the
            /// code shown here.
            /// </summary>
            public static bool _Needs_Context = true;
        }

        class marshal_context : IDisposable
        {
        /// <summary>
        /// Entries are disposed in list order when the context is disposed. Entries that are not
        /// IDisposable are skipped. The list is never cleared, so disposing the context twice
        /// disposes each entry twice.
        /// </summary>
        internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();

        void CleanUp()
        {
            System.Collections.Generic.LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    IDisposable disposable = enumerator.Current as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                } while (enumerator.MoveNext());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        // marshal helper functions
        public unsafe string ConvertFromNative(char* _from)
        {
            // A null pointer gives a null string. Otherwise the string copies characters up to the
            // first null terminator.
            string result;
            if (_from == null)
            {
                result = null;
            }
            else
            {
                result = new string(_from);
            }
            return result;
        }

        public class PlaceholderMarshaler
        {
        }

        public class NativeStringMarshaler
        {
            /// <summary>
            /// Dereferences _from exactly once, so _from itself must point to a valid slot, though
            /// that slot may hold null. The cleanup list is not touched.
            /// </summary>
            public static unsafe string marshal_as(char** _from, System.Collections.Generic.LinkedList<object> _clean_up_list)
            {
                char* value = *_from;
                string result;
                if (value == null)
                {
                    result = null;
                }
                else
                {
                    result = new string(value);
                }
                return result;
            }
        }

        public class EmptyMarshaler
        {
        }

        }// marshal_context
    }

    /// <summary>
    /// Owns one marshal_context and disposes it when the holder is disposed. op_MemberSelection
    /// hands out the wrapped context without transferring ownership.
    /// </summary>
    class MarshalContextHolder : IDisposable
    {
        private interop.marshal_context m_handle;

        public MarshalContextHolder(interop.marshal_context _ptr)
        {
            m_handle = _ptr;
        }

        public interop.marshal_context op_MemberSelection()
        {
            return m_handle;
        }

        private void DisposeContext()
        {
            interop.marshal_context handle = m_handle;
            if (handle != null)
            {
                IDisposable disposable = handle;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeContext();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
