using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterU8 objects
    public unsafe class ParameterU8Wrapper : ParameterWrapper, ParameterU8Interface
    {
        // Here are the event handling
        private ParameterValueU8ChangedEventHandler pParameterValueU8ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueU8ChangedEventHandler nativeParameterValueU8Changed;

        public ParameterU8Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueU8Changed = new NativeParameterValueU8ChangedEventHandler(this.NativeParameterValueU8Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueU8Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueU8ChangedEventHandler ParameterValueU8Changed
        {
            add
            {
                this.pParameterValueU8ChangedEvent = (ParameterValueU8ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueU8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueU8ChangedEvent = (ParameterValueU8ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueU8ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueU8Changed(ulong value, int[] indexes)
        {
            if (this.pParameterValueU8ChangedEvent != null)
                this.pParameterValueU8ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(ulong value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref ulong value, int[] indexes)
        {
            fixed (ulong* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueU8Changed
        // This function gets called from the native world

        private void NativeParameterValueU8Changed(ulong value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueU8Changed(value, indexes1);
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
