using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterU4 objects
    public unsafe class ParameterU4Wrapper : ParameterWrapper, ParameterU4Interface
    {
        // Here are the event handling
        private ParameterValueU4ChangedEventHandler pParameterValueU4ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueU4ChangedEventHandler nativeParameterValueU4Changed;

        public ParameterU4Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueU4Changed = new NativeParameterValueU4ChangedEventHandler(this.NativeParameterValueU4Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueU4Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueU4ChangedEventHandler ParameterValueU4Changed
        {
            add
            {
                this.pParameterValueU4ChangedEvent = (ParameterValueU4ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueU4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueU4ChangedEvent = (ParameterValueU4ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueU4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueU4Changed(uint value, int[] indexes)
        {
            if (this.pParameterValueU4ChangedEvent != null)
                this.pParameterValueU4ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(uint value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref uint value, int[] indexes)
        {
            fixed (uint* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueU4Changed
        // This function gets called from the native world        
        private void NativeParameterValueU4Changed(uint value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueU4Changed(value, indexes1);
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
