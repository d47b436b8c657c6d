/*
 * Wraps a native filter pointer for managed callers: most members forward straight to the native
 * object, pinning strings as null-terminated UTF-16 and wrapping returned channel and parameter
 * pointers in new managed wrappers. The constructor registers a managed callback, held by a
 * GCHandle, through which native graph notifications reach the GraphNotification event. Channel
 * wrappers get this filter as their block, and parameters get a typed wrapper chosen by base type.
 * Dispose or Release unhooks the callback, frees the handle, releases the native filter and clears
 * the pointer, so no other member may be called afterwards.
 */
using System;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for Filter objects
    public unsafe partial class FilterWrapper : FilterInterface, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and cleared by ReleaseFilter; every forwarding member
        /// dereferences it without a check.
        /// </summary>
        internal IFilter* filter;
        /// <summary>
        /// Allocated in the constructor and freed only inside ReleaseFilter's null check, so it is
        /// freed at most once.
        /// </summary>
        private GCHandle gch;
        // Here are the event handling
        private GraphNotificationEventHandler graph_notification;

        /// <summary>
        /// The filter pointer must be non-null, because the constructor dereferences it to register
        /// the callback.
        /// </summary>
        public FilterWrapper(IFilter* filter)
        {
            this.filter = filter;
            // The handle keeps the callback alive while the native filter holds its pointer.
            NativeGraphNotificationEventHandler callback = new NativeGraphNotificationEventHandler(this.NativeGraphNotificationCallback);
            this.gch = GCHandle.Alloc((object)callback);
            filter->SetGraphNotificationCallback(Marshal.GetFunctionPointerForDelegate(callback));
        }

        // Releases the native Filter object: the engine drops the filter and its wires.
        private void ReleaseFilter()
        {
            // A second call finds the pointer already null and does nothing, so the handle and the
            // native filter are never released twice.
            if (this.filter != null)
            {
                // The callback is unhooked before the handle is freed, so the native filter cannot
                // call a delegate that may already have been collected.
                this.filter->SetGraphNotificationCallback(IntPtr.Zero);
                this.gch.Free();
                this.filter->Release();
                // Clearing the pointer last is what makes a later release see null and skip.
                this.filter = (IFilter*)0;
            }
        }

        //Here are the methods
        public virtual void Release()
        {
            // Release and Dispose do the same work, so call only one of them.
            if (this != null)
                this.Dispose();
            GC.KeepAlive((object)(this));
        }

        public virtual string GetId()
        {
            char* id = this.filter->GetId();
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            // Unlike GetId, this passes the native pointer straight on; a null char* yields an
            // empty string here rather than null.
            return new string(this.filter->GetName());
        }

        public virtual int SetName(string name)
        {
            // A null name gives a null pointer to the native call, and an empty name gives a
            // pointer to its terminator.
            fixed (char* p = name) return this.filter->SetName(p);
        }

        public virtual string GetLibraryId()
        {
            return new string(this.filter->GetLibraryId());
        }

        public virtual string GetLibraryName()
        {
            return new string(this.filter->GetLibraryName());
        }

        public virtual string GetLibraryVersion()
        {
            return new string(this.filter->GetLibraryVersion());
        }

        public virtual int GetInputChannelCount()
        {
            return this.filter->GetInputChannelCount();
        }

        public virtual int GetInputChannelDef()
        {
            return this.filter->GetInputChannelDef();
        }

        public virtual int GetInputChannelMin()
        {
            return this.filter->GetInputChannelMin();
        }

        public virtual int GetInputChannelMax()
        {
            return this.filter->GetInputChannelMax();
        }

        public virtual int GetInputChannelIndex(string id)
        {
            fixed (char* p = id) return this.filter->GetInputChannelIndex(p);
        }

        public virtual ChannelInterface GetInputChannel(int index)
        {
            IChannel* channel = this.filter->GetInputChannel(index);
            // Each call creates a new wrapper, so two calls for the same channel return distinct
            // objects that share the native pointer and this filter as parent.
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual ChannelInterface GetInputChannel(string id)
        {
            IChannel* channel;
            // The id stays pinned only for the native lookup; the returned channel pointer is
            // wrapped after the string is unpinned.
            fixed (char* p = id) channel = this.filter->GetInputChannel(p);
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual int AddInputChannel()
        {
            return this.filter->AddInputChannel();
        }

        /// <summary>
        /// No index is passed, so which input channel goes is decided on the native side.
        /// </summary>
        public virtual int RemoveInputChannel()
        {
            return this.filter->RemoveInputChannel();
        }

        public virtual int GetOutputChannelCount()
        {
            return this.filter->GetOutputChannelCount();
        }

        public virtual int GetOutputChannelDef()
        {
            return this.filter->GetOutputChannelDef();
        }

        public virtual int GetOutputChannelMin()
        {
            return this.filter->GetOutputChannelMin();
        }

        public virtual int GetOutputChannelMax()
        {
            return this.filter->GetOutputChannelMax();
        }

        public virtual int GetOutputChannelIndex(string id)
        {
            fixed (char* p = id) return this.filter->GetOutputChannelIndex(p);
        }

        public virtual ChannelInterface GetOutputChannel(int index)
        {
            IChannel* channel = this.filter->GetOutputChannel(index);
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual ChannelInterface GetOutputChannel(string id)
        {
            IChannel* channel;
            fixed (char* p = id) channel = this.filter->GetOutputChannel(p);
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual int AddOutputChannel()
        {
            return this.filter->AddOutputChannel();
        }

        public virtual int RemoveOutputChannel()
        {
            return this.filter->RemoveOutputChannel();
        }

        public virtual int GetParameterCount()
        {
            return this.filter->GetParameterCount();
        }

        public virtual ParameterInterface GetParameter(string id)
        {
            IParameter* parameter;
            fixed (char* p = id) parameter = this.filter->GetParameter(p);
            // A null parameter pointer gives null, through CreateParameter's check.
            return CreateParameter(parameter);
        }

        public virtual ParameterInterface GetParameter(int index)
        {
            return CreateParameter(this.filter->GetParameter(index));
        }

        // The wrapper of a parameter is the typed one of its base type.
        private static ParameterInterface CreateParameter(IParameter* parameter)
        {
            // Checked first because the base type is read through the pointer.
            if (parameter == null)
                return null;
            // The native base type is copied and matched exactly; for example "F4" gives a
            // ParameterF4Wrapper whose SetValue takes a float, and "XY" gives a
            // ParameterXYWrapper.
            switch (new string(parameter->GetBaseType()))
            {
                case "B1": return new ParameterB1Wrapper(parameter);
                case "F4": return new ParameterF4Wrapper(parameter);
                case "F8": return new ParameterF8Wrapper(parameter);
                case "I1": return new ParameterI1Wrapper(parameter);
                case "I2": return new ParameterI2Wrapper(parameter);
                case "I4": return new ParameterI4Wrapper(parameter);
                case "I8": return new ParameterI8Wrapper(parameter);
                case "U1": return new ParameterU1Wrapper(parameter);
                case "U2": return new ParameterU2Wrapper(parameter);
                case "U4": return new ParameterU4Wrapper(parameter);
                case "U8": return new ParameterU8Wrapper(parameter);
                case "XY": return new ParameterXYWrapper(parameter);
                // Any other string, including an empty one, gets the untyped wrapper, which raises
                // only the general ParameterValueChanged event.
                default: return new ParameterWrapper(parameter);
            }
        }

        // Native Event: GraphNotification
        // This function gets called from the native world

        private void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            // Each native string is copied into a managed string before raising, so handlers never
            // hold pointers into native memory. Each pointer must point to null-terminated UTF-16
            // text.
            string code = new string(strcod);
            string highValue = new string(strhval);
            string lowValue = new string(strlval);
            // Handlers run synchronously on whichever thread the native filter used to call back.
            this.raise_GraphNotification(code, highValue, lowValue);
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                // Combining with a null field yields just the new handler, so the first
                // subscription needs no special case.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Combine((Delegate)this.graph_notification, (Delegate)value);
                // Keeps this wrapper reachable until the handler list has been updated.
                GC.KeepAlive((object)this);
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged, and removing
                // the last one sets the field back to null.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Remove((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        /// <summary>
        /// Public, so managed code can also raise the event directly without any native call.
        /// </summary>
        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            // With no subscribers the notification is dropped, because invoking the null field
            // would throw.
            if (this.graph_notification == null)
                return;
            this.graph_notification(code, hvalue, lvalue);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose releases; the false path does nothing.
            if (disposing)
                this.ReleaseFilter();
        }

        /// Dispose the Filter so that it releases the native Filter object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
