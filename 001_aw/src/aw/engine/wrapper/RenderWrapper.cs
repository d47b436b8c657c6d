using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    // Wrapper definition for Render objects
    public unsafe partial class RenderWrapper : RenderInterface, IDisposable
    {
        private IRender* render;
        private GCHandle gch;		
		// Here are the event handling
        private GraphNotificationEventHandler graph_notification;

        public virtual int SetName(string name)
        {
            return -1;
        }

        // Native Event: GraphNotification
        // This function gets called from the native world

        private void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            // Each native string is copied into a managed string before raising, so handlers never
            // hold pointers into native memory. Each pointer must point to null-terminated UTF-16
            // text.
            string str1 = new string(strcod);
            string str2 = new string(strhval);
            string str3 = new string(strlval);
            this.raise_GraphNotification(str1, str2, str3);
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Combine((Delegate)this.graph_notification, (Delegate)value);
                // Keeps this wrapper reachable until the handler list has been updated.
                GC.KeepAlive((object)this);
            }
            remove
            {
                this.graph_notification = (GraphNotificationEventHandler)Delegate.Remove((Delegate)this.graph_notification, (Delegate)value);
                GC.KeepAlive((object)this);
            }
        }

        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            // With no subscribers the notification is dropped, because invoking the null field
            // would throw.
            if (this.graph_notification == null)
                return;
            this.graph_notification(code, hvalue, lvalue);
        }

        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Only an explicit Dispose releases anything; the false path does nothing.
            if (A_0)
                this.ii();
        }

        /// Dispose the Render so that it releases the native Render object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
