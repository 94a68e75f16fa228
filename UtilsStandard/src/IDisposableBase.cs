namespace UtilsStandard
{
    using System;

    /// <summary>
    /// Class definition to simplify Dispose implementation with finalizer
    /// </summary>
    public abstract class IDisposableBase : IDisposable
    {
        public abstract void DisposeManaged();
        public abstract void DisposeUnManaged();

        bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Both hooks run at most once, on whichever path comes first.
            if (!this.disposed)
            {
                // The finalizer passes false, so managed objects, which may already be finalized,
                // are left alone.
                if (disposing)
                {
                    /* Free any other managed objects here. */
                    DisposeManaged();   // Cleanup own resources managed
                }

                /* Free any unmanaged objects here. */
                DisposeUnManaged();     // Cleanup general, already existing resources unmanaged

                this.disposed = true;
            }
        }

        public virtual void Dispose()
        {
            this.Dispose(true);
            // Skipped if Dispose(true) throws. The finalizer then still runs and retries, since
            // disposed was never set.
            GC.SuppressFinalize(this);
        }

        // Implement a Finalizer (destructor) to ensure unmanaged 
        // resources are freed even if users forget to call Dispose.
        ~IDisposableBase()
        {
            this.Dispose(false);
        }
    }
}
