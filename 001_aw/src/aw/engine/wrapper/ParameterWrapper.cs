using System;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for Parameter objects
    public unsafe class ParameterWrapper : ParameterInterface, IDisposable
    {
        /// <summary>
        /// Protected so each typed subclass can free the handle before this class clears the
        /// pointer.
        /// </summary>
        protected GCHandle gch;
        protected IParameter* parameter;
        // Here are the event handling
        private ParameterValueChangedEventHandler pParameterValueChangedEvent;
        private void ReleaseParameter()
        {
            // Only clears the pointer; nothing native is released here.
            this.parameter = (IParameter*)0;
        }

        public virtual event ParameterValueChangedEventHandler ParameterValueChanged
        {
            add
            {
                this.pParameterValueChangedEvent = (ParameterValueChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueChangedEvent = (ParameterValueChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueChanged(string id, object[] rawdata)
        {
            // With no subscribers nothing is raised. Handlers receive the same rawdata array, not
            // a copy.
            if (this.pParameterValueChangedEvent != null)
                this.pParameterValueChangedEvent(id, rawdata);
            GC.KeepAlive((object)this);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Typed subclasses reach this last, after freeing their handle.
            if (A_0)
                this.ReleaseParameter();
        }

        /// Dispose the Parameter so that it releases the native Parameter object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
