/*
 * Wraps a native filter library, forwarding queries for its id, name, version and path and copying
 * each native string into a managed one. Release and Dispose both end in ReleaseFilterLibrary,
 * which calls the native Release once and then nulls the pointer so later disposals skip it.
 */
using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    // Wrapper definition for FilterLibrary objects
    public unsafe partial class FilterLibraryWrapper : FilterLibraryInterface, IDisposable
    {
        /// <summary>
        /// Nulled after the native Release; the getters dereference it without a check.
        /// </summary>
        private IFilterLibrary* filterlibrary;

        public FilterLibraryWrapper(IFilterLibrary* filterlibrary)
        {
            this.filterlibrary = filterlibrary;
        }

        // Releases the native FilterLibrary object: the engine removes the library.
        private void ReleaseFilterLibrary()
        {
            if (this.filterlibrary != null)
            {
                // The native Release runs before the pointer is cleared, and the null check around
                // it keeps a second Dispose from releasing twice.
                this.filterlibrary->Release();
                this.filterlibrary = (IFilterLibrary*)0;
            }
        }

        //Here are the methods
        public virtual void Release()
        {
            if (this != null)
                this.Dispose();
            GC.KeepAlive((object)(this));
        }

        public virtual int SetName(string name)
        {
            // Returns -1 without calling the native object.
            return -1;
        }

        public virtual string GetId()
        {
            char* id = this.filterlibrary->GetId();
            // A null native id becomes a null string; the other getters copy without that check.
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            return new string(this.filterlibrary->GetName());
        }

        public virtual string GetVersion()
        {
            return new string(this.filterlibrary->GetVersion());
        }

        public virtual string GetPath()
        {
            return new string(this.filterlibrary->GetPath());
        }
        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseFilterLibrary();
        }

        /// Dispose the FilterLibrary so that it releases the native FilterLibrary object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
