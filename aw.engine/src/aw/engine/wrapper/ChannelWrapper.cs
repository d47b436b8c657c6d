/*
 * Holds a native channel pointer together with the block wrapper that created it, forwarding id,
 * name, type and index queries to the native channel. GetBlock answers from the stored parent
 * without touching native code. Disposal only clears the pointer and never calls into the native
 * channel.
 */
using System;
using System.Runtime.InteropServices;


namespace aw.engine.wrapper
{
    // Wrapper definition for Channel objects
    public unsafe class ChannelWrapper : ChannelInterface, IDisposable
    {
        /// <summary>
        /// Set to null by ReleaseChannel; the queries use it without a check.
        /// </summary>
        internal IChannel* channel;
        private BlockInterface parent;
       private void ReleaseChannel()
        {
            // Only forgets the pointer; the native channel is not released here.
            this.channel = (IChannel*)0;
        }

        public ChannelWrapper(IChannel* channel, BlockInterface parent)
           
        {
            this.channel = channel;
            // The parent is the capture or render wrapper that handed out this channel.
            this.parent = parent;
        }

        //Here are the methods
        public virtual string GetId()
        {
            char* id = this.channel->GetId();
            return id == null ? null : new string(id);
        }

        public virtual string GetName()
        {
            return new string(this.channel->GetName());
        }

        /// <summary>
        /// The new modifier hides object.GetType, so calling it through an object-typed reference
        /// gives the runtime type instead.
        /// </summary>
        public new virtual int GetType()
        {
            return this.channel->GetType();
        }

        public virtual int GetIndex()
        {
            return this.channel->GetIndex();
        }

        public virtual BlockInterface GetBlock()
        {
            // No native call; returns the stored parent, which may be null if the creator passed
            // null.
            return this.parent;
        }
        //Here are the destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this.ReleaseChannel();
        }

        /// Dispose the Channel so that it releases the native Channel object

        public void Dispose()
        {
            //Cleaning up code
            Dispose(true);
            GC.SuppressFinalize((object)(this));
            GC.KeepAlive((object)(this));
        }
    }
}
