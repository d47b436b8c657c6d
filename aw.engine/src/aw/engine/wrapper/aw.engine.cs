/*
 * Wraps a native engine, reached through raw IEngine pointers, in managed classes that expose it
 * through the EngineInterface family of interfaces. EngineManager.SelectEngine gets an engine
 * pointer from aw.core.dll for a driver path and stores an EngineWrapper as the shared static
 * Engine. EngineManager.ReleaseEngine disposes that wrapper, and its Destroy hands the pointer
 * back to the DLL. Each EngineWrapper getter forwards to the native object and wraps a non-null
 * result in a new wrapper object, or returns null. Strings go in as pinned UTF-16 pointers and
 * come back as managed copies, and native callbacks are turned into the Synch, DriverNotification
 * and GraphNotification events.
 */
using System;
using System.Runtime.InteropServices;

namespace aw.engine.wrapper
{
    public partial class EngineWrapper : EngineInterface, IDisposable
    {
        /// <summary>
        /// Registers the three native callbacks with the engine. The handle keeps their delegates
        /// alive for as long as the engine may call them.
        /// </summary>
        public unsafe EngineWrapper(IEngine* e)
        {
            // The pointer is stored before any callback is registered, because every forwarding
            // method and Destroy dereference it; it stays set until Destroy clears it.
            this.e = e;
            NativeSynchEventHandler synchCallback = new NativeSynchEventHandler(NativeSynchCallback);
            NativeDriverNotificationEventHandler driverNotificationCallback = new NativeDriverNotificationEventHandler(NativeDriverNotificationCallback);
            NativeGraphNotificationEventHandler graphNotificationCallback = new NativeGraphNotificationEventHandler(NativeGraphNotificationCallback);
            // A GCHandle of the default kind over one array pins nothing but keeps all three
            // delegates reachable, and Destroy can drop them with a single Free.
            gch = GCHandle.Alloc(new Delegate[] { synchCallback, driverNotificationCallback, graphNotificationCallback });
            // Marshal.GetFunctionPointerForDelegate does not itself keep the delegate alive, so
            // the handle has to exist before these pointers are handed out and must outlive the
            // engine's use of them.
            e->SetSynchCallback(Marshal.GetFunctionPointerForDelegate(synchCallback));
            e->SetDriverNotificationCallback(Marshal.GetFunctionPointerForDelegate(driverNotificationCallback));
            e->SetGraphNotificationCallback(Marshal.GetFunctionPointerForDelegate(graphNotificationCallback));
        }

        /// <summary>
        /// Hands the engine back to aw.core.dll, which stops it and frees everything it owns; the
        /// callbacks are freed after that, when nothing can call them any more.
        /// </summary>
        private unsafe void Destroy()
        {
            // The null check makes Destroy idempotent: a second Dispose or Release finds e already
            // null and skips both the native release and gch.Free, which throws
            // InvalidOperationException when called on a handle that was already freed.
            if (e != null)
            {
                EngineManager.ReleaseEngineNative(e);
                // Once e is null, this wrapper no longer points at the released engine, so no
                // forwarding method may be called on it after Dispose.
                e = null;
                gch.Free();
            }
        }

        public virtual void Release()
        {
            // Release goes through IDisposable.Dispose, so any override of Dispose(bool) still
            // runs and the native engine is released exactly as on a direct Dispose.
            if (this != null) ((IDisposable)(this)).Dispose();
            GC.KeepAlive(this);
        }

        public virtual unsafe DriverListInterface GetDriverList()
        {
            // Each call wraps the native list in a new DriverListWrapper; a null list from the
            // engine becomes null, not an empty wrapper.
            IDriverList* driverlist = e->GetDriverList();
            return driverlist == null ? null : new DriverListWrapper(driverlist);
        }

        public virtual unsafe int OpenDriver(string id)
        {
            // fixed pins the string only until OpenDriver returns, so the pointer is valid just
            // for this call; a null id becomes a null char* passed straight through to the engine.
            fixed (char* p = id) return e->OpenDriver(p);
        }

        public virtual unsafe int CloseDriver()
        {
            // The engine's int status is returned unchanged; the wrapper keeps no record of which
            // driver is open.
            return e->CloseDriver();
        }

        public virtual unsafe int GetInputDeviceCount()
        {
            // Neither count is cached; each call asks the engine again, so the value can change
            // between calls.
            return e->GetInputDeviceCount();
        }

        public virtual unsafe int GetOutputDeviceCount()
        {
            return e->GetOutputDeviceCount();
        }

        public virtual unsafe CaptureInterface GetInputDevice(string id)
        {
            ICapture* capture;
            // The id stays pinned only while GetInputDevice runs; the returned capture pointer is
            // not tied to that pin.
            fixed (char* p = id) capture = e->GetInputDevice(p);
            // A null from the engine becomes null, otherwise a fresh CaptureWrapper, so two
            // lookups of the same device give two distinct objects and reference equality does not
            // identify a device.
            return capture == null ? null : new CaptureWrapper(capture);
        }

        public virtual unsafe CaptureInterface GetInputDevice(int index)
        {
            // The index is passed without a range check; an index outside the engine's list is
            // answered by whatever the engine returns, and a null result maps to null.
            ICapture* capture = e->GetInputDevice(index);
            return capture == null ? null : new CaptureWrapper(capture);
        }

        public virtual unsafe RenderInterface GetOutputDevice(string id)
        {
            IRender* render;
            fixed (char* p = id) render = e->GetOutputDevice(p);
            // Same wrapping rule as the input devices, with a new RenderWrapper per non-null
            // result.
            return render == null ? null : new RenderWrapper(render);
        }

        public virtual unsafe RenderInterface GetOutputDevice(int index)
        {
            IRender* render = e->GetOutputDevice(index);
            return render == null ? null : new RenderWrapper(render);
        }

        public virtual unsafe int SelectInputDevice(string id)
        {
            // Selecting and releasing input or output devices only forward the pinned id and
            // return the engine's status code.
            fixed (char* p = id) return e->SelectInputDevice(p);
        }

        public virtual unsafe int ReleaseInputDevice(string id)
        {
            fixed (char* p = id) return e->ReleaseInputDevice(p);
        }

        public virtual unsafe int SelectOutputDevice(string id)
        {
            fixed (char* p = id) return e->SelectOutputDevice(p);
        }

        public virtual unsafe int ReleaseOutputDevice(string id)
        {
            fixed (char* p = id) return e->ReleaseOutputDevice(p);
        }

        public virtual unsafe int CreateInputDevice(string id, string name, int def_channels, int min_channels, int max_channels)
        {
            // Both strings are pinned together in one fixed statement and stay pinned until
            // CreateInputDevice returns; the three channel counts reach the engine as given, with
            // no range or ordering check here.
            fixed (char* p = id, n = name) return e->CreateInputDevice(p, n, def_channels, min_channels, max_channels);
        }

        public virtual unsafe int DestroyInputDevice(string id)
        {
            fixed (char* p = id) return e->DestroyInputDevice(p);
        }

        public virtual unsafe int CreateOutputDevice(string id, string name, int def_channels, int min_channels, int max_channels)
        {
            // Same pinning as CreateInputDevice; the counts are passed unvalidated.
            fixed (char* p = id, n = name) return e->CreateOutputDevice(p, n, def_channels, min_channels, max_channels);
        }

        public virtual unsafe int DestroyOutputDevice(string id)
        {
            fixed (char* p = id) return e->DestroyOutputDevice(p);
        }

        public virtual unsafe int GetSampleFormatCount()
        {
            return e->GetSampleFormatCount();
        }

        public virtual unsafe SampleFormatInterface GetSampleFormat(string id)
        {
            ISampleFormat* sampleformat;
            // Lookup by id; the returned pointer is wrapped in a fresh SampleFormatWrapper or
            // mapped to null.
            fixed (char* p = id) sampleformat = e->GetSampleFormat(p);
            return sampleformat == null ? null : new SampleFormatWrapper(sampleformat);
        }

        public virtual unsafe SampleFormatInterface GetSampleFormat(int index)
        {
            ISampleFormat* sampleformat = e->GetSampleFormat(index);
            return sampleformat == null ? null : new SampleFormatWrapper(sampleformat);
        }

        public virtual unsafe SampleFormatInterface QuerySampleFormat()
        {
            // Unlike GetSampleFormat this takes no key; the engine alone decides which format
            // pointer comes back, and null maps to null.
            ISampleFormat* sampleformat = e->QuerySampleFormat();
            return sampleformat == null ? null : new SampleFormatWrapper(sampleformat);
        }

        public virtual unsafe int SelectSampleFormat(string id)
        {
            fixed (char* p = id) return e->SelectSampleFormat(p);
        }

        public virtual unsafe int GetBufferSize()
        {
            return e->GetBufferSize();
        }

        public virtual unsafe int SetBufferSize(int buffersize)
        {
            // No validation happens here: zero or negative sizes reach the engine as they are, and
            // its int result is returned.
            return e->SetBufferSize(buffersize);
        }

        public virtual unsafe int Start()
        {
            // Start and Stop return the engine's status code directly; the wrapper tracks no
            // running state of its own.
            return e->Start();
        }

        public virtual unsafe int Stop()
        {
            return e->Stop();
        }

        public virtual unsafe int GetFilterLibraryCount()
        {
            return e->GetFilterLibraryCount();
        }

        public virtual unsafe FilterLibraryInterface GetFilterLibrary(string id)
        {
            IFilterLibrary* filterlibrary;
            fixed (char* p = id) filterlibrary = e->GetFilterLibrary(p);
            return filterlibrary == null ? null : new FilterLibraryWrapper(filterlibrary);
        }

        public virtual unsafe FilterLibraryInterface GetFilterLibrary(int index)
        {
            IFilterLibrary* filterlibrary = e->GetFilterLibrary(index);
            return filterlibrary == null ? null : new FilterLibraryWrapper(filterlibrary);
        }

        public virtual unsafe int TestFilterLibrary(string filterlibrarypath)
        {
            // The library path is pinned only for the call, the same as AddFilterLibrary below;
            // only the int result comes back.
            fixed (char* p = filterlibrarypath) return e->TestFilterLibrary(p);
        }

        public virtual unsafe int AddFilterLibrary(string filterlibrarypath)
        {
            fixed (char* p = filterlibrarypath) return e->AddFilterLibrary(p);
        }

        public virtual unsafe int RemoveFilterLibrary(string id)
        {
            fixed (char* p = id) return e->RemoveFilterLibrary(p);
        }

        public virtual unsafe int RemoveFilterLibrary(int index)
        {
            // Removal by index and by id both return the engine's status code without touching any
            // wrappers already handed out.
            return e->RemoveFilterLibrary(index);
        }

        public virtual unsafe int GetFilterCount()
        {
            return e->GetFilterCount();
        }

        public virtual unsafe FilterInterface GetFilter(int index)
        {
            IFilter* filter = e->GetFilter(index);
            return filter == null ? null : new FilterWrapper(filter);
        }

        public virtual unsafe FilterInterface GetFilter(string id)
        {
            IFilter* filter;
            // A filter found by id is wrapped in a new FilterWrapper per call, or returned as
            // null.
            fixed (char* p = id) filter = e->GetFilter(p);
            return filter == null ? null : new FilterWrapper(filter);
        }

        public virtual unsafe FilterInterface QueryFilter(string filterlibraryid)
        {
            IFilter* filter;
            // The argument is a filter library id rather than a filter id; whatever filter pointer
            // the engine hands back is wrapped.
            fixed (char* p = filterlibraryid) filter = e->QueryFilter(p);
            return filter == null ? null : new FilterWrapper(filter);
        }

        public virtual unsafe int ReleaseFilter(string id)
        {
            // Releasing a filter does not invalidate FilterWrapper objects obtained earlier; they
            // still hold the native pointer.
            fixed (char* p = id) return e->ReleaseFilter(p);
        }

        public virtual unsafe int GetWireCount()
        {
            return e->GetWireCount();
        }

        public virtual unsafe WireInterface GetWire(int index)
        {
            IWire* wire = e->GetWire(index);
            // Wires follow the same index and id lookup rule as filters, each non-null result
            // getting a new WireWrapper.
            return wire == null ? null : new WireWrapper(wire);
        }

        public virtual unsafe WireInterface GetWire(string id)
        {
            IWire* wire;
            fixed (char* p = id) wire = e->GetWire(p);
            return wire == null ? null : new WireWrapper(wire);
        }

        // A null channel lets the engine pick the block's first free channel.
        public virtual unsafe WireInterface CreateWire(FilterInterface source, ChannelInterface source_channel, RenderInterface sink, ChannelInterface sink_channel)
        {
            // Each end is downcast to its concrete wrapper to reach the native pointer, so an end
            // of another implementing class throws InvalidCastException and a null source or sink
            // throws NullReferenceException; only the two channels may be null.
            IWire* wire = e->CreateWire(((FilterWrapper)source).filter, Channel(source_channel), ((RenderWrapper)sink).render, Channel(sink_channel));
            return wire == null ? null : new WireWrapper(wire);
        }

        public virtual unsafe WireInterface CreateWire(FilterInterface source, ChannelInterface source_channel, FilterInterface sink, ChannelInterface sink_channel)
        {
            // Filter-to-filter overload; both ends are read through FilterWrapper.filter under the
            // same casting rule.
            IWire* wire = e->CreateWire(((FilterWrapper)source).filter, Channel(source_channel), ((FilterWrapper)sink).filter, Channel(sink_channel));
            return wire == null ? null : new WireWrapper(wire);
        }

        public virtual unsafe WireInterface CreateWire(CaptureInterface source, ChannelInterface source_channel, FilterInterface sink, ChannelInterface sink_channel)
        {
            // Capture-to-filter overload; the source must be a CaptureWrapper and the sink a
            // FilterWrapper.
            IWire* wire = e->CreateWire(((CaptureWrapper)source).capture, Channel(source_channel), ((FilterWrapper)sink).filter, Channel(sink_channel));
            return wire == null ? null : new WireWrapper(wire);
        }

        public virtual unsafe WireInterface CreateWire(CaptureInterface source, ChannelInterface source_channel, RenderInterface sink, ChannelInterface sink_channel)
        {
            IWire* wire = e->CreateWire(((CaptureWrapper)source).capture, Channel(source_channel), ((RenderWrapper)sink).render, Channel(sink_channel));
            return wire == null ? null : new WireWrapper(wire);
        }

        private static unsafe IChannel* Channel(ChannelInterface channel)
        {
            // A null ChannelInterface becomes a null IChannel*; any other value must be a
            // ChannelWrapper or the cast throws.
            return channel == null ? null : ((ChannelWrapper)channel).channel;
        }

        public virtual unsafe int DestroyWire(string id)
        {
            // Destroying a wire by id leaves WireWrapper objects already handed out holding their
            // old pointer.
            fixed (char* p = id) return e->DestroyWire(p);
        }

        /// <summary>
        /// Forwards the engine's sync tick counter unchanged to Synch subscribers.
        /// </summary>
        private void NativeSynchCallback(long counter)
        {
            // The event is raised synchronously, so handlers run on the thread the engine calls
            // back on, and the callback returns to the engine only after they finish.
            raise_Synch(counter);
        }

        /// <summary>
        /// Both pointers are read as null-terminated UTF-16 text, matching the Unicode char set
        /// used for the native imports.
        /// </summary>
        private unsafe void NativeDriverNotificationCallback(char* strcod, char* strval)
        {
            string code, value;
            // Both native strings are copied into managed strings before any handler runs, so
            // handlers never hold the native pointers.
            code = new String(strcod);
            value = new String(strval);

            // A handler that throws stops the remaining handlers in the list, and the exception
            // leaves this callback.
            raise_DriverNotification(code, value);
        }

        private unsafe void NativeGraphNotificationCallback(char* strcod, char* strhval, char* strlval)
        {
            string code, highValue, lowValue;
            // Each of the three native strings is copied before the event is raised, so the
            // pointers only need to stay valid for this call.
            code = new String(strcod);
            highValue = new String(strhval);
            // The low value is copied last; all three copies are finished before any handler sees
            // them.
            lowValue = new String(strlval);

            raise_GraphNotification(code, highValue, lowValue);
        }

        public virtual event SynchEventHandler Synch
        {
            add
            {
                // Delegate.Combine with a null list simply yields the new handler.
                synch = (SynchEventHandler)Delegate.Combine(synch, value);
                // KeepAlive keeps the wrapper reachable until the handler list has been stored.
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
                // Delegate.Combine appends, so adding the same handler twice makes it run twice
                // for each notification.
                driver_notification = (DriverNotificationEventHandler)Delegate.Combine(driver_notification, value);
                GC.KeepAlive(this);
            }
            remove
            {
                // Delegate.Remove drops only the last matching occurrence, so a handler added
                // twice needs two removals.
                driver_notification = (DriverNotificationEventHandler)Delegate.Remove(driver_notification, value);
                GC.KeepAlive(this);
            }
        }

        public virtual event GraphNotificationEventHandler GraphNotification
        {
            add
            {
                // Same combine and remove rules as the other two events.
                graph_notification = (GraphNotificationEventHandler)Delegate.Combine(graph_notification, value);
                GC.KeepAlive(this);
            }
            remove
            {
                graph_notification = (GraphNotificationEventHandler)Delegate.Remove(graph_notification, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// raise_Synch is public and virtual, so outside code or a subclass can fire Synch as if
        /// the engine had ticked.
        /// </summary>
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
            // A notification that arrives while no handler is attached is dropped, with nothing
            // queued for later subscribers.
            if (((DriverNotificationEventHandler)driver_notification) != null)
            {
                ((DriverNotificationEventHandler)driver_notification)(code, value);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual void raise_GraphNotification(string code, string hvalue, string lvalue)
        {
            // The high and low values reach handlers in the order the engine supplied them.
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
                // Destroy is where the native engine is given back and the callback handle is
                // freed.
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

        /// <summary>
        /// Set once in the constructor and cleared by Destroy; a null value marks this wrapper as
        /// released.
        /// </summary>
        private unsafe IEngine* e;
        /// <summary>
        /// Holds the array of the three callback delegates from the constructor until Destroy frees
        /// it.
        /// </summary>
        private GCHandle gch;

        /// <summary>
        /// Multicast handler lists behind the three events; each is null while no handler is
        /// attached.
        /// </summary>
        private SynchEventHandler synch;
        private DriverNotificationEventHandler driver_notification;
        private GraphNotificationEventHandler graph_notification;
    }

    public partial class WireWrapper : WireInterface, IDisposable
    {
        /// <summary>
        /// The pointer is stored without a check; within EngineWrapper a WireWrapper is only built
        /// from a non-null wire.
        /// </summary>
        public unsafe WireWrapper(IWire* wire)
        {
            this.wire = wire;
        }

        /// <summary>
        /// Only forgets the pointer; the engine owns the wire until DestroyWire.
        /// </summary>
        private unsafe void clear()
        {
            wire = default(IWire*);
        }

        public virtual unsafe string GetId()
        {
            // A null id from the native wire is returned as null instead of being copied.
            char* id = wire->GetId();
            return id == null ? null : new string(id);
        }

        public virtual unsafe string GetName()
        {
            // The name is copied into a managed string, so the caller never holds the native
            // buffer.
            return new string(wire->GetName());
        }

        public virtual unsafe BlockInterface GetSource()
        {
            // Each call wraps the source in a new BlockWrapper, or returns null.
            IBlock* block = wire->GetSource();
            return block == null ? null : new BlockWrapper(block);
        }

        public virtual unsafe ChannelInterface GetSourceChannel()
        {
            IChannel* channel = wire->GetSourceChannel();
            // The source block is fetched again through GetSource, so the channel wrapper gets its
            // own new BlockWrapper rather than one shared with earlier calls.
            return channel == null ? null : new ChannelWrapper(channel, GetSource());
        }

        public virtual unsafe BlockInterface GetSink()
        {
            IBlock* block = wire->GetSink();
            return block == null ? null : new BlockWrapper(block);
        }

        public virtual unsafe ChannelInterface GetSinkChannel()
        {
            IChannel* channel = wire->GetSinkChannel();
            // Same as GetSourceChannel, pairing the sink channel with a freshly fetched sink
            // block.
            return channel == null ? null : new ChannelWrapper(channel, GetSink());
        }

        public virtual void Release()
        {
            // Release disposes, which only clears the pointer; the native wire lives on in the
            // engine.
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

        /// <summary>
        /// Cleared to a null pointer by Dispose; the getters must not be called after that.
        /// </summary>
        private unsafe IWire* wire;
    }

    /// <summary>
    /// Read-only view of one native sample format; Dispose leaves ownership of the native object
    /// with the engine.
    /// </summary>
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

        public virtual unsafe string GetId()
        {
            char* id = sampleformat->GetId();
            // A null id is returned as null; otherwise the text is copied up to its terminator.
            return id == null ? null : new string(id);
        }

        public virtual unsafe string GetName()
        {
            return new string(sampleformat->GetName());
        }

        public virtual unsafe int GetSampleRate()
        {
            // The sample rate is returned exactly as the engine reports it, with no conversion
            // here.
            return sampleformat->GetSampleRate();
        }

        public virtual unsafe int GetBitsPerSample()
        {
            // Bits per sample likewise come straight from the native format.
            return sampleformat->GetBitsPerSample();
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

    /// <summary>
    /// Minimal id and name view over a native IId, with the same null and disposal rules as the
    /// other wrappers.
    /// </summary>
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

        public virtual unsafe string GetId()
        {
            // A null id pointer maps to null instead of being copied.
            char* s = id->GetId();
            return s == null ? null : new string(s);
        }

        public virtual unsafe string GetName()
        {
            return new string(id->GetName());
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

    /// <summary>
    /// Id and name view of a native block that can also be renamed; renaming goes straight to the
    /// native object.
    /// </summary>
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

        public virtual unsafe string GetId()
        {
            char* id = block->GetId();
            return id == null ? null : new string(id);
        }

        public virtual unsafe string GetName()
        {
            return new string(block->GetName());
        }

        public virtual unsafe int SetName(string name)
        {
            // The new name is pinned only for the call; a null name is passed on as a null
            // pointer.
            fixed (char* p = name) return block->SetName(p);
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
    /// <summary>
    /// Holds at most one engine wrapper at a time in a static field shared by all callers.
    /// </summary>
    public static class EngineManager
    {
        /// <summary>
        /// StdCall and Unicode must match the native export, so char* carries UTF-16 text.
        /// </summary>
        [DllImport("aw.core.dll", EntryPoint = "GetEngine", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern IEngine* GetEngineNative(
          char* driverpath);

        /// <summary>
        /// Internal so that EngineWrapper.Destroy can hand the pointer back to the DLL that created
        /// it.
        /// </summary>
        [DllImport("aw.core.dll", EntryPoint = "ReleaseEngine", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static unsafe extern void ReleaseEngineNative(
          IEngine* handle);

        /// <summary>
        /// Asks aw.core.dll for the engine of the driver at driverpath. Returns 0 and makes it the
        /// Engine, or -1 when no engine is given for that path.
        /// </summary>
        public static unsafe int SelectEngine(string driverpath)
        {
            IEngine* e;
            // The path is pinned only for the call to GetEngine; a null path goes through as a
            // null pointer.
            fixed (char* p = driverpath) e = GetEngineNative(p);
            // On a null engine pointer the current Engine is left as it was and -1 is reported.
            if (e == null)
            {
                return -1;
            }
            // The new wrapper registers its callbacks with the engine at once and replaces
            // whatever Engine held before.
            engine = new wrapper.EngineWrapper(e);
            return 0;
        }

        public static void ReleaseEngine()
        {
            // Resetting to null after Release makes a second call a no-op.
            if (engine != null)
            {
                // Release disposes the wrapper, which gives the native engine back to aw.core.dll
                // and frees the callback handle.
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

        /// <summary>
        /// Static and shared, so every caller of Engine sees the same wrapper until it is replaced
        /// or released.
        /// </summary>
        private static EngineInterface engine = null;
    }
}
