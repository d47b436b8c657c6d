using System;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for DriverList objects
    public unsafe partial class DriverListWrapper : DriverListInterface, IDisposable
    {
        private IDriverList* driverlist;

        public DriverListWrapper(IDriverList* driverlist)
          
        {
            this.driverlist = driverlist;
        }

        // Releases the native DriverList object, which the engine made for this wrapper.
        private void ReleaseDriverList()
        {
            if (this.driverlist != null)
            {
                this.driverlist->Release();
                this.driverlist = (IDriverList*)0;
            }
        }

        //Here are the methods
        public virtual void Release()
        {
            // Release and Dispose do the same work, so call only one of them.
            if (this != null)
                this.Dispose();
            GC.KeepAlive((object)(this));
        }

        public virtual int GetDriverCount()
        {
            return this.driverlist->GetDriverCount();
        }

        public virtual string GetDriverId(int index)
        {
            char* id = this.driverlist->GetDriverId(index);
            return id == null ? null : new string(id);
        }

        public virtual string GetDriverName(int index)
        {
            char* name = this.driverlist->GetDriverName(index);
            return name == null ? null : new string(name);
        }
        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose releases; the false path does nothing.
            if (disposing)
                this.ReleaseDriverList();
        }

        /// Dispose the DriverList so that it releases the native DriverList object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            // The release has already run, so any finalizer for this object is skipped.
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
