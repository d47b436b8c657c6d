using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for ParameterF4 objects
    public unsafe class ParameterF4Wrapper : ParameterWrapper, ParameterF4Interface
    {
        // Here are the event handling
        private ParameterValueF4ChangedEventHandler pParameterValueF4ChangedEvent;
        // Alive as long as this wrapper, which the base class's handle keeps.
        private NativeParameterValueF4ChangedEventHandler nativeParameterValueF4Changed;

        public ParameterF4Wrapper(IParameter* parameter)
            : base(parameter)
        {
            this.nativeParameterValueF4Changed = new NativeParameterValueF4ChangedEventHandler(this.NativeParameterValueF4Changed);
            parameter->SetValueTypedChangedCallback(Marshal.GetFunctionPointerForDelegate(this.nativeParameterValueF4Changed));
        }

        private void FreeHandle()
        {
            // The handle must still be allocated, because GCHandle.Free throws
            // InvalidOperationException otherwise. So Dispose(true) must run only once.
            this.gch.Free();
            GC.KeepAlive((object)this);
        }

        public virtual event ParameterValueF4ChangedEventHandler ParameterValueF4Changed
        {
            add
            {
                this.pParameterValueF4ChangedEvent = (ParameterValueF4ChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueF4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueF4ChangedEvent = (ParameterValueF4ChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueF4ChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueF4Changed(float value, int[] indexes)
        {
            if (this.pParameterValueF4ChangedEvent != null)
                this.pParameterValueF4ChangedEvent(value, indexes);
            GC.KeepAlive((object)this);
        }

        //Here are the methods
        public virtual int SetValue(float value, int[] indexes)
        {
            fixed (int* p = indexes)
                return this.parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
        }

        public virtual int GetValue(ref float value, int[] indexes)
        {
            fixed (float* v = &value)
            fixed (int* p = indexes)
                return this.parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
        }

        // Native Event: ParameterValueF4Changed
        // This function gets called from the native world

        private void NativeParameterValueF4Changed(float value, int* indexes, int indexCount)
        {
            // Copies indexCount indexes so handlers can keep the array after the callback returns. For
            // example, indexCount = 3 copies indexes[0] to indexes[2], and indexCount = 0 gives an empty array.
            int[] indexes1 = new int[indexCount];
            for (int index = 0; index < indexCount; ++index)
                indexes1[index] = indexes[index];
            this.raise_ParameterValueF4Changed(value, indexes1);
        }

        //Here are the destructors
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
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
