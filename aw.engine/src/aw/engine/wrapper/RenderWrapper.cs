/*
 * Wraps a native render object so managed code can read its identity and input-channel limits,
 * add, find and remove input channels, and receive its graph notifications as a managed event. The
 * constructor roots a callback delegate with a GCHandle and passes its function pointer to native
 * code. Notifications arrive in NativeGraphNotificationCallback, are copied into strings and
 * raised through raise_GraphNotification. Dispose(true) clears the native callback, frees the
 * handle and nulls the pointer, with a null check so a second Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    // Wrapper definition for Render objects
    public unsafe partial class RenderWrapper : RenderInterface, IDisposable
    {
        /// <summary>
        /// Every method dereferences this pointer; ReleaseRender nulls it, which is what the null
        /// check there relies on.
        /// </summary>
        internal IRender* render;
        /// <summary>
        /// Allocated once in the constructor and freed once in ReleaseRender.
        /// </summary>
        private GCHandle gch;		
		// Here are the event handling
        private GraphNotificationEventHandler graph_notification;

        public RenderWrapper(IRender* render)
        {
            this.render = render;
            // The handle keeps the callback alive while the native render holds its pointer.
            NativeGraphNotificationEventHandler callback = new NativeGraphNotificationEventHandler(this.NativeGraphNotificationCallback);
            // Rooting the delegate first means it is already reachable when native code can first
            // call through the pointer.
            this.gch = GCHandle.Alloc((object)callback);
            render->SetGraphNotificationCallback(Marshal.GetFunctionPointerForDelegate(callback));
        }

        // Releases the native Render object: the device stays the engine's, so this unhooks the
        // callback, frees its handle and forgets the pointer.
        private void ReleaseRender()
        {
            if (this.render != null)
            {
                // The native callback is cleared before the handle is freed, so native code cannot
                // reach a delegate that may be collected.
                this.render->SetGraphNotificationCallback(IntPtr.Zero);
                this.gch.Free();
                this.render = (IRender*)0;
            }
        }

        //Here are the methods
        public virtual string GetId()
        {
            char* id = this.render->GetId();
            // A null native id comes back as a null string.
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            // Copies the native characters up to the terminating null into a managed string.
            return new string(this.render->GetName());
        }

        public virtual int GetInputChannelCount()
        {
            return this.render->GetInputChannelCount();
        }

        public virtual int GetInputChannelDef()
        {
            return this.render->GetInputChannelDef();
        }

        public virtual int GetInputChannelMin()
        {
            return this.render->GetInputChannelMin();
        }

        public virtual int GetInputChannelMax()
        {
            return this.render->GetInputChannelMax();
        }

        public virtual int GetInputChannelIndex(string id)
        {
            // The string is pinned only for this call; a null id gives a null pointer.
            fixed (char* p = id) return this.render->GetInputChannelIndex(p);
        }

        public virtual ChannelInterface GetInputChannel(int index)
        {
            IChannel* channel = this.render->GetInputChannel(index);
            // A new ChannelWrapper with this render as its block is made on every call; a null
            // native channel gives null.
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual ChannelInterface GetInputChannel(string id)
        {
            IChannel* channel;
            // The lookup runs inside the fixed statement because the pinned pointer is not valid
            // after it.
            fixed (char* p = id) channel = this.render->GetInputChannel(p);
            return channel == null ? null : new ChannelWrapper(channel, this);
        }

        public virtual int AddInputChannel()
        {
            return this.render->AddInputChannel();
        }

        public virtual int RemoveInputChannel(string id)
        {
            fixed (char* p = id) return this.render->RemoveInputChannel(p);
        }

        public virtual int RemoveInputChannel(int index)
        {
            return this.render->RemoveInputChannel(index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsSelected()
        {
            // Any nonzero native result counts as selected.
            return this.render->IsSelected() != 0;
        }

        public virtual int SetName(string name)
        {
            // Returns -1 without calling the native object.
            return -1;
        }

        // Native Event: GraphNotification
        // This function gets called from the native world

        private void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            // The three values are copied before raising, so handlers hold only managed strings.
            string code = new string(strcod);
            string highValue = new string(strhval);
            string lowValue = new string(strlval);
            this.raise_GraphNotification(code, highValue, lowValue);
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                // Adding the same handler twice makes it run twice, in the order added.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Combine((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
            remove
            {
                // Delegate.Remove drops the last matching entry; an unknown handler leaves the
                // list unchanged.
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Remove((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            // Without subscribers the notification is dropped.
            if (this.graph_notification == null)
                return;
            this.graph_notification(code, hvalue, lvalue);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the disposing path releases; false does nothing here.
            if (disposing)
                this.ReleaseRender();
        }

        /// Dispose the Render so that it releases the native Render object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            // An explicit Dispose leaves nothing for finalization to do.
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
