using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterI8 objects
    public unsafe class ParameterI8Wrapper : ParameterWrapper, ParameterI8Interface
    {
        // Here are the event handling
        private ParameterValueI8ChangedEventHandler pParameterValueI8ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueI8ChangedEventHandler nativeParameterValueI8Changed;

        public ParameterI8Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueI8Changed = new NativeParameterValueI8ChangedEventHandler(this.NativeParameterValueI8Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueI8Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueI8ChangedEventHandler ParameterValueI8Changed
        {
            add
            {
                this.pParameterValueI8ChangedEvent = (ParameterValueI8ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueI8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueI8ChangedEvent = (ParameterValueI8ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueI8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueI8Changed(long value, int[] indexes)
        {
            if (this.pParameterValueI8ChangedEvent != null)
                this.pParameterValueI8ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(long value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref long value, int[] indexes)
        {
            fixed (long* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueI8Changed
        // This function gets called from the native world
        private void NativeParameterValueI8Changed(long value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueI8Changed(value, indexes1);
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
