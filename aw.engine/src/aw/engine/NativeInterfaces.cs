/*
 * Wraps the native objects of aw.core.dll as structs used only through pointers, and each method
 * calls straight through the object's function table by slot number. An engine object is the entry
 * point. Its methods hand out pointers to driver lists, capture and render devices, channels,
 * sample formats, filter libraries, filters, parameters and wires, and each is read through the
 * struct of its kind. A kind that extends another repeats that kind's slots at the same numbers:
 * IId's two slots open every table except the driver list's, and IBlock's three open those of
 * devices, filters and filter libraries. A wrapper is correct only while its slot numbers and
 * argument types match the native table exactly, since one wrong index calls a different function
 * with the wrong arguments.
 */
namespace aw.engine
{
    // The native objects of aw.core.dll, as the wrappers reach them. Each object starts with a
    // pointer to its table of Cdecl function pointers; the first argument of each is the object.
    // A table holds the methods of the managed interface in their order, the methods of the
    // interface it extends first, and an event becomes a Set...Callback slot that takes the
    // function pointer of the Native* delegate (IntPtr.Zero unregisters it). Strings are
    // NUL-terminated UTF-16 and stay the object's; a bool travels as one byte. The parameter
    // table ends with the three slots that every typed parameter interface shares, the value
    // passed by address in the parameter's base type.

    public unsafe struct IId
    {
        /// <summary>
        /// This is the only field, matching the table pointer at the start of the native object.
        /// Whatever else the object holds stays out of view, so these structs are used only through
        /// pointers that native code returned and are never copied by value.
        /// </summary>
        public void** vtbl;

        /// <summary>
        /// fixed pins this and yields its address. For a struct reached through a native pointer,
        /// that address is the pointer itself, so the object is passed as the first argument.
        /// Called on a copy, the method would pass the copy's address instead.
        /// </summary>
        public char* GetId() { fixed (IId* t = &this) return ((delegate* unmanaged[Cdecl]<IId*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IId* t = &this) return ((delegate* unmanaged[Cdecl]<IId*, char*>)vtbl[1])(t); }
    }

    /// <summary>
    /// Has the same first two slots as IId, plus SetName at slot 2. Devices, filters and filter
    /// libraries begin with these three slots, so a pointer to any of them can be read as an
    /// IBlock, as a wire's source and sink are.
    /// </summary>
    public unsafe struct IBlock
    {
        public void** vtbl;

        public char* GetId() { fixed (IBlock* t = &this) return ((delegate* unmanaged[Cdecl]<IBlock*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IBlock* t = &this) return ((delegate* unmanaged[Cdecl]<IBlock*, char*>)vtbl[1])(t); }
        /// <summary>
        /// Returns the native int status unchanged. No wrapper in this file turns a status into an
        /// exception, so callers check it themselves.
        /// </summary>
        public int SetName(char* name) { fixed (IBlock* t = &this) return ((delegate* unmanaged[Cdecl]<IBlock*, char*, int>)vtbl[2])(t, name); }
    }

    public unsafe struct IChannel
    {
        public void** vtbl;

        public char* GetId() { fixed (IChannel* t = &this) return ((delegate* unmanaged[Cdecl]<IChannel*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IChannel* t = &this) return ((delegate* unmanaged[Cdecl]<IChannel*, char*>)vtbl[1])(t); }
        /// <summary>
        /// new hides object.GetType, so GetType on an IChannel returns the native channel type from
        /// slot 2 rather than a System.Type.
        /// </summary>
        public new int GetType() { fixed (IChannel* t = &this) return ((delegate* unmanaged[Cdecl]<IChannel*, int>)vtbl[2])(t); }
        public int GetIndex() { fixed (IChannel* t = &this) return ((delegate* unmanaged[Cdecl]<IChannel*, int>)vtbl[3])(t); }
        /// <summary>
        /// Returns the owning block as an IBlock, whichever kind of device or filter it is; only
        /// IBlock's three slots apply through that pointer.
        /// </summary>
        public IBlock* GetBlock() { fixed (IChannel* t = &this) return ((delegate* unmanaged[Cdecl]<IChannel*, IBlock*>)vtbl[4])(t); }
    }

    /// <summary>
    /// A capture device has IBlock's slots, then the output channel slots, the selection flag and
    /// the graph callback. IRender below has the same layout, with input channels in place of
    /// output ones.
    /// </summary>
    public unsafe struct ICapture
    {
        public void** vtbl;

        public char* GetId() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*>)vtbl[1])(t); }
        public int SetName(char* name) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*, int>)vtbl[2])(t, name); }
        public int GetOutputChannelCount() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int>)vtbl[3])(t); }
        public int GetOutputChannelDef() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int>)vtbl[4])(t); }
        public int GetOutputChannelMin() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int>)vtbl[5])(t); }
        public int GetOutputChannelMax() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int>)vtbl[6])(t); }
        public int GetOutputChannelIndex(char* id) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*, int>)vtbl[7])(t, id); }
        /// <summary>
        /// Each overload has its own slot, with the index form at 8 and the id form at 9. C# picks
        /// the overload by argument type, so an int and a char* go to different native functions,
        /// and the order of each pair must follow the table.
        /// </summary>
        public IChannel* GetOutputChannel(int index) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int, IChannel*>)vtbl[8])(t, index); }
        public IChannel* GetOutputChannel(char* id) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*, IChannel*>)vtbl[9])(t, id); }
        public int AddOutputChannel() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int>)vtbl[10])(t); }
        public int RemoveOutputChannel(char* id) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, char*, int>)vtbl[11])(t, id); }
        /// <summary>
        /// Here the id form comes first at slot 11 and the index form second at slot 12, the
        /// reverse of the Get pair above.
        /// </summary>
        public int RemoveOutputChannel(int index) { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, int, int>)vtbl[12])(t, index); }
        /// <summary>
        /// Returns the native bool as its raw byte; callers turn it into a bool by testing it
        /// against 0.
        /// </summary>
        public byte IsSelected() { fixed (ICapture* t = &this) return ((delegate* unmanaged[Cdecl]<ICapture*, byte>)vtbl[13])(t); }
        /// <summary>
        /// The native side keeps only the raw function pointer. The delegate it was made from must
        /// therefore stay referenced in managed code until the slot is cleared with IntPtr.Zero, or
        /// the collector may free it while callbacks still arrive.
        /// </summary>
        public void SetGraphNotificationCallback(System.IntPtr callback) { fixed (ICapture* t = &this) ((delegate* unmanaged[Cdecl]<ICapture*, System.IntPtr, void>)vtbl[14])(t, callback); }
    }

    /// <summary>
    /// A render device mirrors the capture layout for input channels; in IEngine.CreateWire a
    /// render appears only as a sink.
    /// </summary>
    public unsafe struct IRender
    {
        public void** vtbl;

        public char* GetId() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*>)vtbl[1])(t); }
        public int SetName(char* name) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*, int>)vtbl[2])(t, name); }
        public int GetInputChannelCount() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int>)vtbl[3])(t); }
        public int GetInputChannelDef() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int>)vtbl[4])(t); }
        public int GetInputChannelMin() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int>)vtbl[5])(t); }
        public int GetInputChannelMax() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int>)vtbl[6])(t); }
        public int GetInputChannelIndex(char* id) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*, int>)vtbl[7])(t, id); }
        public IChannel* GetInputChannel(int index) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int, IChannel*>)vtbl[8])(t, index); }
        public IChannel* GetInputChannel(char* id) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*, IChannel*>)vtbl[9])(t, id); }
        public int AddInputChannel() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int>)vtbl[10])(t); }
        public int RemoveInputChannel(char* id) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, char*, int>)vtbl[11])(t, id); }
        public int RemoveInputChannel(int index) { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, int, int>)vtbl[12])(t, index); }
        public byte IsSelected() { fixed (IRender* t = &this) return ((delegate* unmanaged[Cdecl]<IRender*, byte>)vtbl[13])(t); }
        public void SetGraphNotificationCallback(System.IntPtr callback) { fixed (IRender* t = &this) ((delegate* unmanaged[Cdecl]<IRender*, System.IntPtr, void>)vtbl[14])(t, callback); }
    }

    /// <summary>
    /// Does not extend IId and has no id or name slots, so Release sits at slot 0 and each driver's
    /// id and name are read by index.
    /// </summary>
    public unsafe struct IDriverList
    {
        public void** vtbl;

        public void Release() { fixed (IDriverList* t = &this) ((delegate* unmanaged[Cdecl]<IDriverList*, void>)vtbl[0])(t); }
        public int GetDriverCount() { fixed (IDriverList* t = &this) return ((delegate* unmanaged[Cdecl]<IDriverList*, int>)vtbl[1])(t); }
        public char* GetDriverId(int index) { fixed (IDriverList* t = &this) return ((delegate* unmanaged[Cdecl]<IDriverList*, int, char*>)vtbl[2])(t, index); }
        public char* GetDriverName(int index) { fixed (IDriverList* t = &this) return ((delegate* unmanaged[Cdecl]<IDriverList*, int, char*>)vtbl[3])(t, index); }
    }

    /// <summary>
    /// Extends IId with rate and bits only; the table has no setter slots, so a format is read here
    /// and chosen through IEngine.SelectSampleFormat.
    /// </summary>
    public unsafe struct ISampleFormat
    {
        public void** vtbl;

        public char* GetId() { fixed (ISampleFormat* t = &this) return ((delegate* unmanaged[Cdecl]<ISampleFormat*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (ISampleFormat* t = &this) return ((delegate* unmanaged[Cdecl]<ISampleFormat*, char*>)vtbl[1])(t); }
        public int GetSampleRate() { fixed (ISampleFormat* t = &this) return ((delegate* unmanaged[Cdecl]<ISampleFormat*, int>)vtbl[2])(t); }
        public int GetBitsPerSample() { fixed (ISampleFormat* t = &this) return ((delegate* unmanaged[Cdecl]<ISampleFormat*, int>)vtbl[3])(t); }
    }

    /// <summary>
    /// The library table stops after Release, version and path at slots 3 to 5, with no channel or
    /// parameter slots.
    /// </summary>
    public unsafe struct IFilterLibrary
    {
        public void** vtbl;

        public char* GetId() { fixed (IFilterLibrary* t = &this) return ((delegate* unmanaged[Cdecl]<IFilterLibrary*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IFilterLibrary* t = &this) return ((delegate* unmanaged[Cdecl]<IFilterLibrary*, char*>)vtbl[1])(t); }
        public int SetName(char* name) { fixed (IFilterLibrary* t = &this) return ((delegate* unmanaged[Cdecl]<IFilterLibrary*, char*, int>)vtbl[2])(t, name); }
        public void Release() { fixed (IFilterLibrary* t = &this) ((delegate* unmanaged[Cdecl]<IFilterLibrary*, void>)vtbl[3])(t); }
        public char* GetVersion() { fixed (IFilterLibrary* t = &this) return ((delegate* unmanaged[Cdecl]<IFilterLibrary*, char*>)vtbl[4])(t); }
        public char* GetPath() { fixed (IFilterLibrary* t = &this) return ((delegate* unmanaged[Cdecl]<IFilterLibrary*, char*>)vtbl[5])(t); }
    }

    /// <summary>
    /// A filter has IBlock's slots and Release at 3, then the library's id, name and version at 4
    /// to 6. Input channels follow at 7 to 15, output channels at 16 to 24, parameters at 25 to 27,
    /// and the graph callback at 28.
    /// </summary>
    public unsafe struct IFilter
    {
        public void** vtbl;

        public char* GetId() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*>)vtbl[1])(t); }
        public int SetName(char* name) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, int>)vtbl[2])(t, name); }
        public void Release() { fixed (IFilter* t = &this) ((delegate* unmanaged[Cdecl]<IFilter*, void>)vtbl[3])(t); }
        public char* GetLibraryId() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*>)vtbl[4])(t); }
        public char* GetLibraryName() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*>)vtbl[5])(t); }
        public char* GetLibraryVersion() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*>)vtbl[6])(t); }
        public int GetInputChannelCount() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[7])(t); }
        public int GetInputChannelDef() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[8])(t); }
        public int GetInputChannelMin() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[9])(t); }
        public int GetInputChannelMax() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[10])(t); }
        public int GetInputChannelIndex(char* id) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, int>)vtbl[11])(t, id); }
        public IChannel* GetInputChannel(int index) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int, IChannel*>)vtbl[12])(t, index); }
        public IChannel* GetInputChannel(char* id) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, IChannel*>)vtbl[13])(t, id); }
        public int AddInputChannel() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[14])(t); }
        /// <summary>
        /// Takes neither an id nor an index, unlike the device Remove slots, so the filter table
        /// holds one Remove slot per direction instead of two.
        /// </summary>
        public int RemoveInputChannel() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[15])(t); }
        public int GetOutputChannelCount() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[16])(t); }
        public int GetOutputChannelDef() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[17])(t); }
        public int GetOutputChannelMin() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[18])(t); }
        public int GetOutputChannelMax() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[19])(t); }
        public int GetOutputChannelIndex(char* id) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, int>)vtbl[20])(t, id); }
        public IChannel* GetOutputChannel(int index) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int, IChannel*>)vtbl[21])(t, index); }
        public IChannel* GetOutputChannel(char* id) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, IChannel*>)vtbl[22])(t, id); }
        public int AddOutputChannel() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[23])(t); }
        public int RemoveOutputChannel() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[24])(t); }
        public int GetParameterCount() { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int>)vtbl[25])(t); }
        /// <summary>
        /// Here the id form sits first at slot 26 and the index form at 27, the reverse of the
        /// channel pairs above.
        /// </summary>
        public IParameter* GetParameter(char* id) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, char*, IParameter*>)vtbl[26])(t, id); }
        public IParameter* GetParameter(int index) { fixed (IFilter* t = &this) return ((delegate* unmanaged[Cdecl]<IFilter*, int, IParameter*>)vtbl[27])(t, index); }
        public void SetGraphNotificationCallback(System.IntPtr callback) { fixed (IFilter* t = &this) ((delegate* unmanaged[Cdecl]<IFilter*, System.IntPtr, void>)vtbl[28])(t, callback); }
    }

    /// <summary>
    /// A parameter has IId's slots, text slots at 2 to 4, then rank and options, the whole-array
    /// transfer at 7 to 9, and the three shared typed slots at 10 to 12.
    /// </summary>
    public unsafe struct IParameter
    {
        public void** vtbl;

        public char* GetId() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[1])(t); }
        public char* GetDescription() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[2])(t); }
        public char* GetLabel() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[3])(t); }
        /// <summary>
        /// Names the base type whose values SetValues, GetValues and the typed slots exchange.
        /// </summary>
        public char* GetBaseType() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[4])(t); }
        // Copies at most size dimensions into rank and returns how many the value has.
        public int GetRank(int* rank, int size) { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, int*, int, int>)vtbl[5])(t, rank, size); }
        public char* GetOptions() { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, char*>)vtbl[6])(t); }
        // size counts values of the base type, here and in the value-changed callback.
        public int SetValues(void* rawdata, int size) { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, void*, int, int>)vtbl[7])(t, rawdata, size); }
        // Copies at most size values into rawdata and returns how many the parameter holds.
        public int GetValues(void* rawdata, int size) { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, void*, int, int>)vtbl[8])(t, rawdata, size); }
        /// <summary>
        /// This slot and SetValueTypedChangedCallback at slot 12 are two separate slots, each
        /// registered and cleared on its own with a function pointer or IntPtr.Zero.
        /// </summary>
        public void SetValueChangedCallback(System.IntPtr callback) { fixed (IParameter* t = &this) ((delegate* unmanaged[Cdecl]<IParameter*, System.IntPtr, void>)vtbl[9])(t, callback); }
        /// <summary>
        /// Unlike SetValues, which passes a run of values with their count, this passes a single
        /// value plus indexCount ints read from indexes.
        /// </summary>
        public int SetValue(void* value, int* indexes, int indexCount) { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, void*, int*, int, int>)vtbl[10])(t, value, indexes, indexCount); }
        public int GetValue(void* value, int* indexes, int indexCount) { fixed (IParameter* t = &this) return ((delegate* unmanaged[Cdecl]<IParameter*, void*, int*, int, int>)vtbl[11])(t, value, indexes, indexCount); }
        public void SetValueTypedChangedCallback(System.IntPtr callback) { fixed (IParameter* t = &this) ((delegate* unmanaged[Cdecl]<IParameter*, System.IntPtr, void>)vtbl[12])(t, callback); }
    }

    /// <summary>
    /// A wire has IId's slots and Release at 2, then its two ends. Each end is a block and one of
    /// its channels, matching the four arguments of IEngine.CreateWire.
    /// </summary>
    public unsafe struct IWire
    {
        public void** vtbl;

        public char* GetId() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, char*>)vtbl[0])(t); }
        public char* GetName() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, char*>)vtbl[1])(t); }
        public void Release() { fixed (IWire* t = &this) ((delegate* unmanaged[Cdecl]<IWire*, void>)vtbl[2])(t); }
        /// <summary>
        /// Returns IBlock* because a source may be a capture or a filter, and a sink a filter or a
        /// render.
        /// </summary>
        public IBlock* GetSource() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, IBlock*>)vtbl[3])(t); }
        public IChannel* GetSourceChannel() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, IChannel*>)vtbl[4])(t); }
        public IBlock* GetSink() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, IBlock*>)vtbl[5])(t); }
        public IChannel* GetSinkChannel() { fixed (IWire* t = &this) return ((delegate* unmanaged[Cdecl]<IWire*, IChannel*>)vtbl[6])(t); }
    }

    public unsafe struct IEngine
    {
        // Stop and CloseDriver wait for the engine's own threads, which call back into managed code.
        // They go through a marshalled delegate, which lets the runtime collect garbage meanwhile
        // (Mono doesn't during a call through an unmanaged function pointer, and a callback waiting
        // for that collection would then never end).
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate int WaitingCall(IEngine* engine);

        public void** vtbl;

        public void Release() { fixed (IEngine* t = &this) ((delegate* unmanaged[Cdecl]<IEngine*, void>)vtbl[0])(t); }
        /// <summary>
        /// The list comes back with its own Release slot, and nothing in this struct releases it on
        /// the caller's behalf.
        /// </summary>
        public IDriverList* GetDriverList() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, IDriverList*>)vtbl[1])(t); }
        public int OpenDriver(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[2])(t, id); }
        /// <summary>
        /// Builds a new delegate from slot 3 on every call instead of casting to a function
        /// pointer. WaitingCall's attribute makes it Cdecl, and its signature matches the slot, so
        /// the fixed engine pointer passes through unchanged.
        /// </summary>
        public int CloseDriver() { fixed (IEngine* t = &this) return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<WaitingCall>((System.IntPtr)vtbl[3])(t); }
        public int GetInputDeviceCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[4])(t); }
        public int GetOutputDeviceCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[5])(t); }
        public ICapture* GetInputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, ICapture*>)vtbl[6])(t, id); }
        public ICapture* GetInputDevice(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, ICapture*>)vtbl[7])(t, index); }
        public IRender* GetOutputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, IRender*>)vtbl[8])(t, id); }
        public IRender* GetOutputDevice(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, IRender*>)vtbl[9])(t, index); }
        public int SelectInputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[10])(t, id); }
        public int ReleaseInputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[11])(t, id); }
        public int SelectOutputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[12])(t, id); }
        public int ReleaseOutputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[13])(t, id); }
        public int CreateInputDevice(char* id, char* name, int def_channels, int min_channels, int max_channels) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, char*, int, int, int, int>)vtbl[14])(t, id, name, def_channels, min_channels, max_channels); }
        public int DestroyInputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[15])(t, id); }
        public int CreateOutputDevice(char* id, char* name, int def_channels, int min_channels, int max_channels) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, char*, int, int, int, int>)vtbl[16])(t, id, name, def_channels, min_channels, max_channels); }
        public int DestroyOutputDevice(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[17])(t, id); }
        public int GetSampleFormatCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[18])(t); }
        public ISampleFormat* GetSampleFormat(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, ISampleFormat*>)vtbl[19])(t, id); }
        public ISampleFormat* GetSampleFormat(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, ISampleFormat*>)vtbl[20])(t, index); }
        public ISampleFormat* QuerySampleFormat() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, ISampleFormat*>)vtbl[21])(t); }
        public int SelectSampleFormat(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[22])(t, id); }
        public int GetBufferSize() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[23])(t); }
        public int SetBufferSize(int buffersize) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, int>)vtbl[24])(t, buffersize); }
        /// <summary>
        /// Start is an ordinary function-pointer call; only CloseDriver at slot 3 and Stop at slot
        /// 26 go through WaitingCall.
        /// </summary>
        public int Start() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[25])(t); }
        public int Stop() { fixed (IEngine* t = &this) return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<WaitingCall>((System.IntPtr)vtbl[26])(t); }
        /// <summary>
        /// The three engine callbacks at slots 27 to 29 follow the same rule as the device ones:
        /// the native side keeps only the raw pointer, so the delegate behind it must stay
        /// referenced.
        /// </summary>
        public void SetSynchCallback(System.IntPtr callback) { fixed (IEngine* t = &this) ((delegate* unmanaged[Cdecl]<IEngine*, System.IntPtr, void>)vtbl[27])(t, callback); }
        public void SetDriverNotificationCallback(System.IntPtr callback) { fixed (IEngine* t = &this) ((delegate* unmanaged[Cdecl]<IEngine*, System.IntPtr, void>)vtbl[28])(t, callback); }
        public void SetGraphNotificationCallback(System.IntPtr callback) { fixed (IEngine* t = &this) ((delegate* unmanaged[Cdecl]<IEngine*, System.IntPtr, void>)vtbl[29])(t, callback); }
        public int GetFilterLibraryCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[30])(t); }
        public IFilterLibrary* GetFilterLibrary(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, IFilterLibrary*>)vtbl[31])(t, id); }
        public IFilterLibrary* GetFilterLibrary(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, IFilterLibrary*>)vtbl[32])(t, index); }
        /// <summary>
        /// TestFilterLibrary and AddFilterLibrary take a file path, while GetFilterLibrary and
        /// RemoveFilterLibrary take an id or an index.
        /// </summary>
        public int TestFilterLibrary(char* filterlibrarypath) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[33])(t, filterlibrarypath); }
        public int AddFilterLibrary(char* filterlibrarypath) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[34])(t, filterlibrarypath); }
        public int RemoveFilterLibrary(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[35])(t, id); }
        public int RemoveFilterLibrary(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, int>)vtbl[36])(t, index); }
        public int GetFilterCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[37])(t); }
        public IFilter* GetFilter(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, IFilter*>)vtbl[38])(t, index); }
        public IFilter* GetFilter(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, IFilter*>)vtbl[39])(t, id); }
        /// <summary>
        /// Takes a library id and returns an IFilter*; ReleaseFilter, at slot 41, takes a char* id
        /// instead.
        /// </summary>
        public IFilter* QueryFilter(char* filterlibraryid) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, IFilter*>)vtbl[40])(t, filterlibraryid); }
        public int ReleaseFilter(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[41])(t, id); }
        public int GetWireCount() { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int>)vtbl[42])(t); }
        public IWire* GetWire(int index) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, int, IWire*>)vtbl[43])(t, index); }
        public IWire* GetWire(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, IWire*>)vtbl[44])(t, id); }
        /// <summary>
        /// There are four overloads with one slot each, covering filter to render, filter to
        /// filter, capture to filter and capture to render. The pointer types choose the slot at
        /// compile time, so no overload accepts a render as source or a capture as sink.
        /// </summary>
        public IWire* CreateWire(IFilter* source, IChannel* source_channel, IRender* sink, IChannel* sink_channel) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, IFilter*, IChannel*, IRender*, IChannel*, IWire*>)vtbl[45])(t, source, source_channel, sink, sink_channel); }
        public IWire* CreateWire(IFilter* source, IChannel* source_channel, IFilter* sink, IChannel* sink_channel) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, IFilter*, IChannel*, IFilter*, IChannel*, IWire*>)vtbl[46])(t, source, source_channel, sink, sink_channel); }
        public IWire* CreateWire(ICapture* source, IChannel* source_channel, IFilter* sink, IChannel* sink_channel) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, ICapture*, IChannel*, IFilter*, IChannel*, IWire*>)vtbl[47])(t, source, source_channel, sink, sink_channel); }
        public IWire* CreateWire(ICapture* source, IChannel* source_channel, IRender* sink, IChannel* sink_channel) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, ICapture*, IChannel*, IRender*, IChannel*, IWire*>)vtbl[48])(t, source, source_channel, sink, sink_channel); }
        /// <summary>
        /// Destroys a wire by id through the engine, while IWire also has its own Release at slot
        /// 2.
        /// </summary>
        public int DestroyWire(char* id) { fixed (IEngine* t = &this) return ((delegate* unmanaged[Cdecl]<IEngine*, char*, int>)vtbl[49])(t, id); }
    }
}
