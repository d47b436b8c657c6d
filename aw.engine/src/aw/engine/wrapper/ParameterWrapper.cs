/*
 * Base wrapper for a native parameter, exposing its metadata, its rank, and its values as boxed
 * objects converted by the base type code. The native parameter stores values as one raw block of
 * fixed-size elements; SetValues packs objects into a byte buffer sized from the type, and
 * GetValues and the change callback unpack such a block through ToObjects. The constructor
 * registers a value-changed callback with native code and roots it with a GCHandle that typed
 * subclasses free in their own FreeHandle before calling this Dispose. Disposal here only clears
 * the pointer.
 */
using System;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for Parameter objects
    public unsafe class ParameterWrapper : ParameterInterface, IDisposable
    {
        /// <summary>
        /// Protected so each typed subclass can free it; this class never frees it itself.
        /// </summary>
        protected GCHandle gch;
        /// <summary>
        /// Typed subclasses call SetValue and GetValue through this pointer, so it is shared with
        /// them.
        /// </summary>
        protected IParameter* parameter;
        // Here are the event handling
        private ParameterValueChangedEventHandler pParameterValueChangedEvent;
        private void ReleaseParameter()
        {
            // Only forgets the pointer; no native release call is made and the handle is left to
            // the subclass.
            this.parameter = (IParameter*)0;
        }

        public ParameterWrapper(IParameter* parameter)
        {
            this.parameter = parameter;
            // The handle keeps the callback, and through it this wrapper with the callback a
            // typed subclass adds, alive while the native parameter holds their pointers.
            NativeParameterValueChangedEventHandler callback = new NativeParameterValueChangedEventHandler(this.NativeParameterValueChangedCallback);
            // The handle is taken before the function pointer reaches native code, so the delegate
            // is rooted before its first possible call.
            this.gch = GCHandle.Alloc((object)callback);
            parameter->SetValueChangedCallback(Marshal.GetFunctionPointerForDelegate(callback));
        }

        //Here are the methods
        public virtual string GetId()
        {
            char* id = this.parameter->GetId();
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            return new string(this.parameter->GetName());
        }

        public virtual string GetDescription()
        {
            char* description = this.parameter->GetDescription();
            return description == null ? null : new string(description);
        }

        public virtual string GetLabel()
        {
            char* label = this.parameter->GetLabel();
            return label == null ? null : new string(label);
        }

        public virtual string GetBaseType()
        {
            return new string(this.parameter->GetBaseType());
        }

        public virtual int[] GetRank()
        {
            // Two-call pattern: passing null and 0 returns the number of dimensions, then the
            // second call fills an array of that size; a 2-D parameter gives a 2-element array.
            int[] rank = new int[this.parameter->GetRank(null, 0)];
            fixed (int* r = rank)
                this.parameter->GetRank(r, rank.Length);
            return rank;
        }

        public virtual string GetOptions()
        {
            char* options = this.parameter->GetOptions();
            return options == null ? null : new string(options);
        }

        /// <summary>
        /// Each element is converted to the parameter's base type and all go to the engine as one
        /// block of raw data.
        /// </summary>
        public virtual int SetValues(object[] rawdata)
        {
            string type = this.GetBaseType();
            // The buffer holds elements, not objects: three values of type F8 need 3 * 8 = 24
            // bytes, and an unrecognised type is sized at 4 bytes per element.
            byte[] buffer = new byte[rawdata.Length * SizeOf(type)];
            fixed (byte* p = buffer)
            {
                for (int index = 0; index < rawdata.Length; ++index)
                {
                    switch (type)
                    {
                        // Writes one byte of 0 or 1 per element, matching the B1 size of 1.
                        case "B1": p[index] = Convert.ToBoolean(rawdata[index]) ? (byte)1 : (byte)0; break;
                        case "F4": ((float*)p)[index] = Convert.ToSingle(rawdata[index]); break;
                        case "F8": ((double*)p)[index] = Convert.ToDouble(rawdata[index]); break;
                        // Convert throws OverflowException for a value outside the target range,
                        // for example 200 as I1, before anything reaches native code.
                        case "I1": ((sbyte*)p)[index] = Convert.ToSByte(rawdata[index]); break;
                        case "I2": ((short*)p)[index] = Convert.ToInt16(rawdata[index]); break;
                        case "I8": ((long*)p)[index] = Convert.ToInt64(rawdata[index]); break;
                        case "U1": p[index] = Convert.ToByte(rawdata[index]); break;
                        case "U2": ((ushort*)p)[index] = Convert.ToUInt16(rawdata[index]); break;
                        case "U4": ((uint*)p)[index] = Convert.ToUInt32(rawdata[index]); break;
                        case "U8": ((ulong*)p)[index] = Convert.ToUInt64(rawdata[index]); break;
                        // Any other type code, including F4-like ones not listed, is written as a
                        // 32-bit int to match SizeOf's default of 4.
                        default: ((int*)p)[index] = Convert.ToInt32(rawdata[index]); break;
                    }
                }
                // The count passed is the number of elements, not the number of bytes in the
                // buffer.
                return this.parameter->SetValues(p, rawdata.Length);
            }
        }

        public virtual object[] GetValues()
        {
            // The first call with a null buffer and 0 returns how many elements the native
            // parameter holds.
            int size = this.parameter->GetValues(null, 0);
            byte[] buffer = new byte[size * SizeOf(this.GetBaseType())];
            fixed (byte* p = buffer)
            {
                // The count the native call reports for the filled buffer is what gets unpacked,
                // not the earlier size.
                size = this.parameter->GetValues(p, size);
                return this.ToObjects(p, size);
            }
        }

        // Native Event: ParameterValueChanged
        // This function gets called from the native world
        private void NativeParameterValueChangedCallback(char* id, void* rawdata, int size)
        {
            // The values are boxed into a new array before raising, so handlers never hold the
            // native buffer.
            string parameterId = id == null ? null : new string(id);
            // A null native id is passed on as a null string.
            this.raise_ParameterValueChanged(parameterId, this.ToObjects(rawdata, size));
        }

        /// <summary>
        /// Boxes size values of the base type: B1 as bool, F4 float, F8 double, I1 to I8 and U1 to
        /// U8 as the signed and unsigned integers of that many bytes, XY as int.
        /// </summary>
        private object[] ToObjects(void* rawdata, int size)
        {
            string type = this.GetBaseType();
            // Size is an element count; a size of 0 yields an empty array.
            object[] values = new object[size];
            for (int index = 0; index < size; ++index)
            {
                switch (type)
                {
                    // Any nonzero byte boxes as true.
                    case "B1": values[index] = ((byte*)rawdata)[index] != 0; break;
                    case "F4": values[index] = ((float*)rawdata)[index]; break;
                    case "F8": values[index] = ((double*)rawdata)[index]; break;
                    case "I1": values[index] = ((sbyte*)rawdata)[index]; break;
                    case "I2": values[index] = ((short*)rawdata)[index]; break;
                    case "I8": values[index] = ((long*)rawdata)[index]; break;
                    case "U1": values[index] = ((byte*)rawdata)[index]; break;
                    case "U2": values[index] = ((ushort*)rawdata)[index]; break;
                    case "U4": values[index] = ((uint*)rawdata)[index]; break;
                    case "U8": values[index] = ((ulong*)rawdata)[index]; break;
                    // An unknown type code reads each element as a 32-bit int, mirroring
                    // SetValues.
                    default: values[index] = ((int*)rawdata)[index]; break;
                }
            }
            return values;
        }

        /// <summary>
        /// Element sizes in bytes used for both packing and unpacking: B1, I1, U1 are 1, I2 and U2
        /// are 2, F8, I8, U8 are 8, and everything else, F4 and I4 included, is 4.
        /// </summary>
        private static int SizeOf(string type)
        {
            switch (type)
            {
                case "B1": case "I1": case "U1": return 1;
                case "I2": case "U2": return 2;
                case "F8": case "I8": case "U8": return 8;
                default: return 4;
            }
        }

        public virtual event ParameterValueChangedEventHandler ParameterValueChanged
        {
            add
            {
                // Delegate.Combine returns a new multicast delegate; handlers run in the order
                // added.
                this.pParameterValueChangedEvent = (ParameterValueChangedEventHandler)Delegate.Combine((Delegate)this.pParameterValueChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.pParameterValueChangedEvent = (ParameterValueChangedEventHandler)Delegate.Remove((Delegate)this.pParameterValueChangedEvent, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_ParameterValueChanged(string id, object[] rawdata)
        {
            // With no subscribers the boxed values are simply dropped.
            if (this.pParameterValueChangedEvent != null)
                this.pParameterValueChangedEvent(id, rawdata);
            GC.KeepAlive((object)this);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this.ReleaseParameter();
        }

        /// Dispose the Parameter so that it releases the native Parameter object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
