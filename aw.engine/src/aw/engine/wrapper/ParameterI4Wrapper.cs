using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterI4 objects
    public unsafe class ParameterI4Wrapper : ParameterWrapper, ParameterI4Interface
    {
        // Here are the event handling
        private ParameterValueI4ChangedEventHandler pParameterValueI4ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueI4ChangedEventHandler nativeParameterValueI4Changed;

        public ParameterI4Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueI4Changed = new NativeParameterValueI4ChangedEventHandler(this.NativeParameterValueI4Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueI4Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueI4ChangedEventHandler ParameterValueI4Changed
        {
            add
            {
                this.pParameterValueI4ChangedEvent = (ParameterValueI4ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueI4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueI4ChangedEvent = (ParameterValueI4ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueI4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueI4Changed(int value, int[] indexes)
        {
            if (this.pParameterValueI4ChangedEvent != null)
                this.pParameterValueI4ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(int value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref int value, int[] indexes)
        {
            fixed (int* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueI4Changed
        // This function gets called from the native world

        private void NativeParameterValueI4Changed(int value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueI4Changed(value, indexes1);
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
