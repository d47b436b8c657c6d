using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterF8 objects
    public unsafe class ParameterF8Wrapper : ParameterWrapper, ParameterF8Interface
    {
        // Here are the event handling
        private ParameterValueF8ChangedEventHandler pParameterValueF8ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueF8ChangedEventHandler nativeParameterValueF8Changed;

        public ParameterF8Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueF8Changed = new NativeParameterValueF8ChangedEventHandler(this.NativeParameterValueF8Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueF8Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueF8ChangedEventHandler ParameterValueF8Changed
        {
            add
            {
                this.pParameterValueF8ChangedEvent = (ParameterValueF8ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueF8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueF8ChangedEvent = (ParameterValueF8ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueF8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueF8Changed(double value, int[] indexes)
        {
            if (this.pParameterValueF8ChangedEvent != null)
                this.pParameterValueF8ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(double value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref double value, int[] indexes)
        {
            fixed (double* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueF8Changed
        // This function gets called from the native world
        private void NativeParameterValueF8Changed(double value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueF8Changed(value, indexes1);
        }

        //Here are the destructors
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally clears the pointer even when freeing the handle throws. The
                // attribute lets it run for corrupted-state exceptions too.
                try
                {
                    this.FreeHandle();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}
