/*
 * Adapts a native IParameter to ParameterXYInterface: values go to and from the native GetValue
 * and SetValue through pinned pointers, and native change notifications come back as managed
 * events. The constructor builds a callback delegate, keeps it in a field and hands its function
 * pointer to the native parameter. When native code calls it, the indexes are copied into a
 * managed array and raise_ParameterValueXYChanged invokes the subscribers. Dispose(true) runs
 * ReleaseHandle before the base disposal.
 */
using System;
using System.Collections.Generic;

namespace aw.engine.wrapper
{
	public partial class ParameterXYWrapper : ParameterWrapper, ParameterXYInterface
	{
        /// <summary>
        /// Multicast list behind the event; null while nobody is subscribed.
        /// </summary>
        private ParameterValueXYChangedEventHandler? pParameterValueXYChangedEvent;

        /// <summary>
        /// Alive as long as this wrapper, which the base class's handle keeps.
        /// </summary>
        private NativeParameterValueXYChangedEventHandler nativeParameterValueXYChanged;

        public unsafe ParameterXYWrapper(IParameter* parameter)
            : base(parameter)
        {
            nativeParameterValueXYChanged = new NativeParameterValueXYChangedEventHandler(NativeParameterValueXYChanged);
            // Without this field the delegate could be collected while native code still holds the
            // pointer taken from it.
            parameter->SetValueTypedChangedCallback(System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(nativeParameterValueXYChanged));
        }

        public virtual unsafe int SetValue(int value, int[] indexes)
        {
            // C# fixed yields a null pointer for a null or empty array, and the count is 0 for
            // null; for example, indexes {2, 7} passes a pointer to 2 with a count of 2.
            fixed (int* p = indexes)
            {
                return parameter->SetValue(&value, p, indexes == null ? 0 : indexes.Length);
            }
        }

        public virtual unsafe int GetValue(ref int value, int[] indexes)
        {
            // Passes the caller's variable by address, so whatever the native GetValue writes
            // there is what the caller sees after the call.
            fixed (int* v = &value)
            fixed (int* p = indexes)
            {
                return parameter->GetValue(v, p, indexes == null ? 0 : indexes.Length);
            }
        }

        private void ReleaseHandle()
        {
            gch.Free();
            GC.KeepAlive(this);
        }

        public virtual event ParameterValueXYChangedEventHandler? ParameterValueXYChanged
        {
            add
            {
                // Combine on a null list yields just the new handler, and Remove of the last
                // handler returns null, which makes the raise a no-op.
                pParameterValueXYChangedEvent = (ParameterValueXYChangedEventHandler?)Delegate.Combine(pParameterValueXYChangedEvent, value);
                GC.KeepAlive(this);
            }
            remove
            {
                pParameterValueXYChangedEvent = (ParameterValueXYChangedEventHandler?)Delegate.Remove(pParameterValueXYChangedEvent, value);
                GC.KeepAlive(this);
            }
        }

        public virtual void raise_ParameterValueXYChanged(int value, int[] indexes)
        {
            if (pParameterValueXYChangedEvent != null)
            {
                pParameterValueXYChangedEvent(value, indexes);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies indexCount ints out of the native buffer so handlers never keep the native pointer. A indexCount of
        /// zero gives an empty array, and a negative indexCount throws OverflowException.
        /// </summary>
        private unsafe void NativeParameterValueXYChanged(int value, int* indexes, int indexCount)
        {
            int index;
            int[] array = new int[indexCount];
            for (index = 0; index < indexCount; index = index + 1)
            {
                array[index] = ((int*)indexes)[index];
            }

            this.raise_ParameterValueXYChanged(value, array);
        }

        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseHandle();
                }

                finally
                {
                    // Placed in finally so base disposal still runs if ReleaseHandle throws; the
                    // non-disposing path skips ReleaseHandle entirely.
                    base.Dispose(true);
                }
            }

            else
            {
                base.Dispose(false);
            }
        }
	}
}
