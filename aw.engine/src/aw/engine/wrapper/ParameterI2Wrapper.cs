using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterI2 objects
    public unsafe class ParameterI2Wrapper : ParameterWrapper, ParameterI2Interface
    {
        // Here are the event handling
        private ParameterValueI2ChangedEventHandler pParameterValueI2ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueI2ChangedEventHandler nativeParameterValueI2Changed;

        public ParameterI2Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueI2Changed = new NativeParameterValueI2ChangedEventHandler(this.NativeParameterValueI2Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueI2Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueI2ChangedEventHandler ParameterValueI2Changed
        {
            add
            {
                this.pParameterValueI2ChangedEvent = (ParameterValueI2ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueI2ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueI2ChangedEvent = (ParameterValueI2ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueI2ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueI2Changed(short value, int[] indexes)
        {
            if (this.pParameterValueI2ChangedEvent != null)
                this.pParameterValueI2ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(short value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref short value, int[] indexes)
        {
            fixed (short* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueI2Changed
        // This function gets called from the native world
        private void NativeParameterValueI2Changed(short value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueI2Changed(value, indexes1);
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
