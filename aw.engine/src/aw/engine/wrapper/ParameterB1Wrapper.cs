using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterB1 objects
    public unsafe class ParameterB1Wrapper : ParameterWrapper, ParameterB1Interface
    {
        // Here are the event handling
        private ParameterValueB1ChangedEventHandler pParameterValueB1ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueB1ChangedEventHandler nativeParameterValueB1Changed;

        public ParameterB1Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueB1Changed = new NativeParameterValueB1ChangedEventHandler(this.NativeParameterValueB1Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueB1Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueB1ChangedEventHandler ParameterValueB1Changed
        {
            add
            {
                this.pParameterValueB1ChangedEvent = (ParameterValueB1ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueB1ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueB1ChangedEvent = (ParameterValueB1ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueB1ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueB1Changed([MarshalAs(UnmanagedType.U1)] bool value, int[] indexes)
        {
            if (this.pParameterValueB1ChangedEvent != null)
                this.pParameterValueB1ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue([MarshalAs(UnmanagedType.U1)] bool value, int[] indexes)
        {
            // A bool travels as one byte.
            byte b = value ? (byte)1 : (byte)0;
            fixed (int* p = indexes)
                return this.parameter->SetValue(&b, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref bool value, int[] indexes)
        {
            byte b = 0;
            int result;
            fixed (int* p = indexes)
                result = this.parameter->GetValue(&b, p, indexes == null ? 0 : indexes.Length);
            value = b != 0;
            return result;
        }

        // Native Event: ParameterValueB1Changed
        // This function gets called from the native world
        private void NativeParameterValueB1Changed([MarshalAs(UnmanagedType.U1)] bool value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueB1Changed(value, indexes1);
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
