/*
 * Wraps one COM reference and releases it through Marshal.ReleaseComObject on Dispose. After
 * disposal the getter throws. The protected setter releases any live object it holds before
 * storing the new one, and clears the disposed flag so the wrapper can be used again.
 */
using System;
using System.Runtime.InteropServices;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    public class ComObject<T> : IDisposable
    {
        T reference;
        bool disposed;

        protected ComObject()
        {
        }

        public ComObject(T reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            this.reference = reference;
        }

        public T
        Reference
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return reference;
            }
            protected set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // A reference is released only if it is still live, so setting a new value after
                // Dispose does not release the old one twice.
                if (reference != null && ! disposed)
                {
                    Dispose(true);
                }

                reference = value;
                disposed = false;
            }
        }

        public void
        Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void
        Dispose(bool disposing)
        {
            // The finalizer passes false, so the release happens only through an explicit Dispose
            // or a replacing set.
            if (disposing)
            {
                if (reference != null)
                {
                    Marshal.ReleaseComObject(reference);
                }

                // Clearing the field means a repeated Dispose skips ReleaseComObject and only sets
                // the flag again.
                reference = default(T);
                disposed = true;
            }
        }

        ~ComObject()
        {
            Dispose(false);
        }
    }
}
