using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterU2 objects
    public unsafe class ParameterU2Wrapper : ParameterWrapper, ParameterU2Interface
    {
        // Here are the event handling
        private ParameterValueU2ChangedEventHandler pParameterValueU2ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueU2ChangedEventHandler nativeParameterValueU2Changed;

        public ParameterU2Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueU2Changed = new NativeParameterValueU2ChangedEventHandler(this.NativeParameterValueU2Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueU2Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueU2ChangedEventHandler ParameterValueU2Changed
        {
            add
            {
                this.pParameterValueU2ChangedEvent = (ParameterValueU2ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueU2ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueU2ChangedEvent = (ParameterValueU2ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueU2ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueU2Changed(ushort value, int[] indexes)
        {
            if (this.pParameterValueU2ChangedEvent != null)
                this.pParameterValueU2ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(ushort value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref ushort value, int[] indexes)
        {
            fixed (ushort* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueU2Changed
        // This function gets called from the native world
        private void NativeParameterValueU2Changed(ushort value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueU2Changed(value, indexes1);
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
