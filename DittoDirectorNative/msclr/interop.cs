/*
 * Holds unmanaged memory behind disposable objects so that it is freed either by Dispose or by the
 * finalizer. MarshalledString copies a string into an unmanaged UTF-16 buffer and writes its
 * address into a slot the caller supplies. UnmanagedPointerHandle frees its block through
 * Module1.FreeBlock. marshal_context collects objects in _clean_up_list and, when it is itself
 * disposed, disposes every IDisposable among them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        // Needed to maintain binary backwards compatibility on the constructor
        // of context_node.
        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Both Dispose paths free _ptr the same way; only the caller differs.
    /// </summary>
    internal unsafe class UnmanagedPointerHandle : context_node_base, IDisposable
    {
        private sbyte* _ptr;

        ~UnmanagedPointerHandle()
        {
            Dispose(false);
        }

        private void DestroyCore()
        {
            Module1.FreeBlock(_ptr);
        }

        private void FinalizeCore()
        {
            Module1.FreeBlock(_ptr);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyCore();
            }
            else
            {
                FinalizeCore();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal unsafe class MarshalledString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// The pointer written to *_to_object stays valid only until this object is disposed or
        /// finalized. A null string gives IntPtr.Zero, which FreeString then skips.
        /// </summary>
        public MarshalledString(char** _to_object, string _from_object)
        {
            IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
            _ip = ip;
            *_to_object = (char*)_ip.ToPointer();
        }

        ~MarshalledString()
        {
            Dispose(false);
        }

        private void Destroy()
        {
            FreeString();
        }

        private void FreeString()
        {
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                FreeString();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after Dispose(true) stops the finalizer from freeing the
            // same buffer again.
            GC.SuppressFinalize(this);
        }
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Items that are not IDisposable are skipped, and the list itself is not emptied.
        /// </summary>
        private void CleanUp()
        {
            foreach (object item in _clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// marshal_context has no finalizer, so if Dispose is never called the listed items are
        /// left to their own finalizers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class UnusedState
        {
            public UnusedState()
            {
            }
        }
    }
}
