/*
 * Wraps a native capture object so managed code can read its identity and output-channel limits,
 * add, find and remove output channels, and receive its graph notifications as a managed event.
 * The constructor registers a delegate with the native side through a function pointer and keeps
 * that delegate reachable with a GCHandle. Native notifications arrive in
 * NativeGraphNotificationCallback, are copied into strings and go out through
 * raise_GraphNotification. Dispose(true) unhooks the callback, frees the handle and nulls the
 * pointer, and ReleaseCapture's null check makes a second Dispose do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    // Wrapper definition for Capture objects
    public unsafe partial class CaptureWrapper : CaptureInterface, IDisposable
    {
        /// <summary>
        /// Every method dereferences this pointer; ReleaseCapture sets it to null, and the null
        /// check there is what makes repeated disposal harmless.
        /// </summary>
        internal ICapture* capture;
        /// <summary>
        /// Allocated once in the constructor and freed once in ReleaseCapture, so the two must stay
        /// paired.
        /// </summary>
        private GCHandle gch;
        // Here are the event handling
        private GraphNotificationEventHandler graph_notification;

        public CaptureWrapper(ICapture* capture)
        {
            this.capture = capture;
            // The handle keeps the callback alive while the native capture holds its pointer.
            NativeGraphNotificationEventHandler callback = new NativeGraphNotificationEventHandler(this.NativeGraphNotificationCallback);
            // The handle is taken before the function pointer is handed to native code, so the
            // delegate is already rooted when native code can first call it.
            this.gch = GCHandle.Alloc((object)callback);
            capture->SetGraphNotificationCallback(Marshal.GetFunctionPointerForDelegate(callback));
        }

        // Releases the native Capture object: the device stays the engine's, so this unhooks the
        // callback, frees its handle and forgets the pointer.
        private void ReleaseCapture()
        {
            if (this.capture != null)
            {
                // Clearing the native callback before freeing the handle keeps native code from
                // calling a delegate the collector may already have reclaimed.
                this.capture->SetGraphNotificationCallback(IntPtr.Zero);
                this.gch.Free();
                this.capture = (ICapture*)0;
            }
        }

        //Here are the methods
        public virtual string GetId()
        {
            char* id = this.capture->GetId();
            // A null native id comes back as a null string instead of failing inside the string
            // constructor.
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            // Copies the native characters up to the terminating null into a new managed string.
            return new string(this.capture->GetName());
        }

        public virtual int GetOutputChannelCount()
        {
            return this.capture->GetOutputChannelCount();
        }

        public virtual int GetOutputChannelDef()
        {
            return this.capture->GetOutputChannelDef();
        }

        public virtual int GetOutputChannelMin()
        {
            return this.capture->GetOutputChannelMin();
        }

        public virtual int GetOutputChannelMax()
        {
            return this.capture->GetOutputChannelMax();
        }

        public virtual int GetOutputChannelIndex(string id)
        {
            // The fixed statement pins the string for the duration of the native call; a null id
            // gives a null pointer.
            fixed (char* p = id) return this.capture->GetOutputChannelIndex(p);
        }

        public virtual ChannelInterface GetOutputChannel(int index)
        {
            IChannel* channel = this.capture->GetOutputChannel(index);
            // Each call builds a new ChannelWrapper whose block is this capture, so two calls for
            // the same index give two distinct wrapper objects; a null native channel gives null.
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual ChannelInterface GetOutputChannel(string id)
        {
            IChannel* channel;
            // The pinned pointer is valid only inside the fixed statement, which is why the native
            // lookup runs there and only the result leaves it.
            fixed (char* p = id) channel = this.capture->GetOutputChannel(p);
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual int AddOutputChannel()
        {
            return this.capture->AddOutputChannel();
        }

        public virtual int RemoveOutputChannel(string id)
        {
            fixed (char* p = id) return this.capture->RemoveOutputChannel(p);
        }

        public virtual int RemoveOutputChannel(int index)
        {
            return this.capture->RemoveOutputChannel(index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsSelected()
        {
            // Any nonzero native result counts as selected.
            return this.capture->IsSelected() != 0;
        }

        public virtual int SetName(string name)
        {
            // Returns -1 without calling the native object, whatever name is passed.
            return -1;
        }

        // Native Event: GraphNotification
        // This function gets called from the native world

        private void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            // All three values are copied into managed strings before raising, so handlers never
            // see native memory.
            string code = new string(strcod);
            string highValue = new string(strhval);
            string lowValue = new string(strlval);
            this.raise_GraphNotification(code, highValue, lowValue);
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                // Delegate.Combine builds a new multicast delegate, so handlers run in the order
                // they were added and adding one twice makes it run twice.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Combine((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                // Delegate.Remove drops the last matching entry; removing a handler that was never
                // added leaves the list as it was.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Remove((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            // With no subscribers the notification is dropped.
            if (this.graph_notification == null)
                return;
            this.graph_notification(code, hvalue, lvalue);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the disposing path releases; a call with false does nothing.
            if (disposing)
                this.ReleaseCapture();
        }


        /// Dispose the Capture so that it releases the native Capture object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            // No finalizer work is needed after an explicit Dispose.
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
