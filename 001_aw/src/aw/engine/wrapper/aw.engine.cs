using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    public partial class EngineWrapper : EngineInterface, IDisposable
    {
        public virtual void Release()
        {
            if (this != null) ((IDisposable)(this)).Dispose();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Forwards the engine's sync tick counter unchanged to Synch subscribers.
        /// </summary>
        private void NativeSynchCallback(long counter)
        {
            raise_Synch((long)(counter));
        }

        /// <summary>
        /// Both pointers are read as null-terminated UTF-16 text, matching the Unicode char set
        /// used for the native imports.
        /// </summary>
        private unsafe void NativeDriverNotificationCallback(char* strcod, char* strval)
        {
            string strcodSString, strvalSString;
            // Both native strings are copied into managed strings before any handler runs, so
            // handlers never hold the native pointers.
            strcodSString = (string)(new String(strcod));
            strvalSString = (string)(new String(strval));

            raise_DriverNotification((string)(strcodSString), (string)(strvalSString));
        }

        private unsafe void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            string strcodSString, strhvalSString, strlvalSString;
            // Each of the three native strings is copied before the event is raised, so the
            // pointers only need to stay valid for this call.
            strcodSString = (string)(new String(strcod));
            strhvalSString = (string)(new String(strhval));
            strlvalSString = (string)(new String(strlval));

            raise_GraphNotification((string)(strcodSString), (string)(strhvalSString), (string)(strlvalSString));
        }

        public virtual event SynchEventHandler Synch
        {
            add
            {
                // Delegate.Combine with a null list simply yields the new handler.
                synch = (SynchEventHandler)Delegate.Combine(synch, value);
                GC.KeepAlive(this);
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged; removing the
                // last one sets it back to null.
                synch = (SynchEventHandler)Delegate.Remove(synch, value);
                GC.KeepAlive(this);
            }
        }

        public virtual event DriverNotificationEventHandler DriverNotification
        {
            add
            {
                driver_notification = (DriverNotificationEventHandler)Delegate.Combine(driver_notification, value);
                GC.KeepAlive(this);
            }
            remove
            {
                driver_notification = (DriverNotificationEventHandler)Delegate.Remove(driver_notification, value);
                GC.KeepAlive(this);
            }
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                graph_notification = (GraphNotificationEventHandler)Delegate.Combine(graph_notification, value);
                GC.KeepAlive(this);
            }
            remove
            {
                graph_notification = (GraphNotificationEventHandler)Delegate.Remove(graph_notification, value);
                GC.KeepAlive(this);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual void raise_Synch(long counter)
        {
            // Synch is null when nobody subscribed or the last handler was removed, so the tick is
            // then dropped.
            if (((SynchEventHandler)synch) != null)
            {
                ((SynchEventHandler)synch)(counter);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual void raise_DriverNotification(string code, string value)
        {
            if (((DriverNotificationEventHandler)driver_notification) != null)
            {
                ((DriverNotificationEventHandler)driver_notification)(code, value);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            if (((GraphNotificationEventHandler)graph_notification) != null)
            {
                ((GraphNotificationEventHandler)graph_notification)(code, hvalue, lvalue);
            }
        }

        /// <summary>
        /// Native cleanup runs only on an explicit Dispose, never when called with false.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // KeepAlive keeps this object reachable until Dispose has finished using its native
            // state.
            System.GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe IEngine* e;
        private GCHandle gch;

        private SynchEventHandler synch;
        private DriverNotificationEventHandler driver_notification;
        private GraphNotificationEventHandler graph_notification;
    }

    public partial class WireWrapper : WireInterface, IDisposable
    {
        public unsafe WireWrapper(IWire* wire)
        {
            this.wire = wire;
        }

        public virtual void Release()
        {
            if (this != null) ((IDisposable)(this)).Dispose();
            GC.KeepAlive(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Clearing only forgets the pointer, it does not release the native wire.
                clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe IWire* wire;
    }

    public class SampleFormatWrapper : SampleFormatInterface, IDisposable
    {
        /// <summary>
        /// Only drops the pointer; the native sample format itself is not freed here.
        /// </summary>
        private unsafe void clear()
        {
            sampleformat = default(ISampleFormat*);
        }

        public unsafe SampleFormatWrapper(ISampleFormat* sampleformat)
        {
            this.sampleformat = sampleformat;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe ISampleFormat* sampleformat;
    }

    public class IdWrapper : IdInterface, IDisposable
    {
        /// <summary>
        /// Only drops the pointer; the native id itself is not freed here.
        /// </summary>
        private unsafe void clear()
        {
            id = default(IId*);
        }

        public unsafe IdWrapper(IId* id)
        {
            this.id = id;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe IId* id;
    }

    public class BlockWrapper : BlockInterface, IDisposable
    {
        /// <summary>
        /// Only drops the pointer; the native block itself is not freed here.
        /// </summary>
        private unsafe void clear()
        {
            block = default(IBlock*);
        }

        public unsafe BlockWrapper(IBlock* block)
        {
            this.block = block;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe IBlock* block;
    }
}

namespace aw.engine
{
    public static class EngineManager
    {
        /// <summary>
        /// StdCall and Unicode must match the native export, so char* carries UTF-16 text.
        /// </summary>
        [DllImport("aw.core.dll", EntryPoint = "GetEngine", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern IEngine* GetEngineNative(
          char* driverpath);

        [DllImport("aw.core.dll", EntryPoint = "ReleaseEngine", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern void ReleaseEngineNative(
          IEngine* handle);

        public static void ReleaseEngine()
        {
            // Resetting to null after Release makes a second call a no-op.
            if (engine != null)
            {
                engine.Release();
                engine = null;
            }
        }

        /// <summary>
        /// Returns null until an engine is assigned and again after ReleaseEngine.
        /// </summary>
        public static EngineInterface Engine
        {
            get
            {
                return engine;
            }
        }

        private static EngineInterface engine = null;
    }
}
