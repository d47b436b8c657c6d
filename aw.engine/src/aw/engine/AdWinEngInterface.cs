/*
 * Declares the managed contracts for an engine that builds a graph of blocks: capture devices with
 * output channels, filters with input and output channels and parameters, and render devices with
 * input channels, all joined by wires. EngineInterface is the entry point for drivers, devices,
 * sample formats, buffer size, start and stop, filter libraries, filters and wires. Parameters
 * offer untyped object-array access plus one typed interface per element type, addressed by an
 * index array. Each managed event delegate has a Cdecl native counterpart that takes raw pointers
 * for callbacks from native code.
 */
using System.Runtime.InteropServices;

namespace aw.engine
{
    /// <summary>
    /// Adds a name setter on top of IdInterface; the capture, render, filter and filter library
    /// interfaces all derive from it.
    /// </summary>
    public interface BlockInterface : IdInterface
    {
        int SetName(string name);
    }

    /// <summary>
    /// A capture block has output channels only; their count bounds are reported as default,
    /// minimum and maximum, and a channel is looked up by index or by id.
    /// </summary>
    public interface CaptureInterface : BlockInterface
    {
        int GetOutputChannelCount();

        int GetOutputChannelDef();

        int GetOutputChannelMin();

        int GetOutputChannelMax();

        int GetOutputChannelIndex(string id);

        ChannelInterface GetOutputChannel(int index);

        ChannelInterface GetOutputChannel(string id);

        /// <summary>
        /// Adding takes no argument, while removing can target a channel by id or by index; the int
        /// results are given no fixed meaning here.
        /// </summary>
        int AddOutputChannel();

        int RemoveOutputChannel(string id);

        int RemoveOutputChannel(int index);

        /// <summary>
        /// The bool crosses interop as a single byte rather than the default four-byte form.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsSelected();

        /// <summary>
        /// Raised with three strings, the same shape the engine and filter interfaces use for graph
        /// notifications.
        /// </summary>
        event GraphNotificationEventHandler? GraphNotification;
    }

    public interface ChannelInterface : IdInterface
    {
        /// <summary>
        /// Through a ChannelInterface reference, GetType() binds to this int-returning member, not
        /// to Object.GetType.
        /// </summary>
        int GetType();

        int GetIndex();

        /// <summary>
        /// Nullable, so a channel may report no owning block.
        /// </summary>
        BlockInterface? GetBlock();
    }

    /// <summary>
    /// Drivers are read by position, with the id and the name taken at the same index.
    /// </summary>
    public interface DriverListInterface
    {
        void Release();

        int GetDriverCount();

        string GetDriverId(int index);

        string GetDriverName(int index);
    }

    /// <summary>
    /// Managed form of NativeDriverNotificationEventHandler: two nullable strings in place of two
    /// char pointers.
    /// </summary>
    public delegate void DriverNotificationEventHandler(string? code, string? value);

    /// <summary>
    /// Root contract: most lookups come in pairs, by string id and by index, and most actions
    /// return an int; devices are selected and released by id.
    /// </summary>
    public interface EngineInterface
    {
        void Release();

        DriverListInterface GetDriverList();

        int OpenDriver(string? id);

        int CloseDriver();

        int GetInputDeviceCount();

        int GetOutputDeviceCount();

        CaptureInterface? GetInputDevice(string? id);

        CaptureInterface? GetInputDevice(int index);

        RenderInterface? GetOutputDevice(string? id);

        RenderInterface? GetOutputDevice(int index);

        int SelectInputDevice(string? id);

        int ReleaseInputDevice(string? id);

        int SelectOutputDevice(string? id);

        int ReleaseOutputDevice(string? id);

        /// <summary>
        /// Channel counts for a new device are given as default, minimum and maximum, the same
        /// three bounds the capture and render interfaces report back.
        /// </summary>
        int CreateInputDevice(string? id, string? name, int def_channels, int min_channels, int max_channels);

        int DestroyInputDevice(string? id);

        int CreateOutputDevice(string? id, string? name, int def_channels, int min_channels, int max_channels);

        int DestroyOutputDevice(string? id);

        int GetSampleFormatCount();

        SampleFormatInterface? GetSampleFormat(string? id);

        SampleFormatInterface? GetSampleFormat(int index);

        /// <summary>
        /// The Query forms take no id, unlike the Get overloads beside them, and may return null.
        /// </summary>
        SampleFormatInterface? QuerySampleFormat();

        int SelectSampleFormat(string? id);

        int GetBufferSize();

        /// <summary>
        /// The buffer size is read and written as a plain int; its unit is not fixed by the
        /// interface.
        /// </summary>
        int SetBufferSize(int buffersize);

        int Start();

        int Stop();

        /// <summary>
        /// Three engine-level events: a counter tick, driver notifications with two strings, and
        /// graph notifications with three.
        /// </summary>
        event SynchEventHandler? Synch;

        event DriverNotificationEventHandler? DriverNotification;

        event GraphNotificationEventHandler? GraphNotification;

        int GetFilterLibraryCount();

        FilterLibraryInterface? GetFilterLibrary(string? id);

        FilterLibraryInterface? GetFilterLibrary(int index);

        /// <summary>
        /// Test and Add both take a library path, while Remove identifies a library by id or by
        /// index.
        /// </summary>
        int TestFilterLibrary(string filterlibrarypath);

        int AddFilterLibrary(string? filterlibrarypath);

        int RemoveFilterLibrary(string id);

        int RemoveFilterLibrary(int index);

        int GetFilterCount();

        FilterInterface? GetFilter(int index);

        FilterInterface? GetFilter(string? id);

        /// <summary>
        /// A filter is obtained from a library id and released by its own id through ReleaseFilter.
        /// </summary>
        FilterInterface? QueryFilter(string filterlibraryid);

        int ReleaseFilter(string? id);

        int GetWireCount();

        WireInterface? GetWire(int index);

        WireInterface? GetWire(string? id);

        /// <summary>
        /// The four overloads fix the allowed wirings: a source is a filter or a capture device, a
        /// sink is a render device or a filter, and either channel may be null.
        /// </summary>
        WireInterface? CreateWire(FilterInterface source, ChannelInterface? source_channel, RenderInterface sink, ChannelInterface? sink_channel);

        WireInterface? CreateWire(FilterInterface source, ChannelInterface? source_channel, FilterInterface sink, ChannelInterface? sink_channel);

        WireInterface? CreateWire(CaptureInterface source, ChannelInterface? source_channel, FilterInterface sink, ChannelInterface? sink_channel);

        WireInterface? CreateWire(CaptureInterface source, ChannelInterface? source_channel, RenderInterface sink, ChannelInterface? sink_channel);

        int DestroyWire(string id);
    }

    /// <summary>
    /// A filter has both sides, each with count bounds and lookup by id or index, plus parameters
    /// and details of the library it came from.
    /// </summary>
    public interface FilterInterface : BlockInterface
    {
        void Release();

        string GetLibraryId();

        string GetLibraryName();

        string GetLibraryVersion();

        int GetInputChannelCount();

        int GetInputChannelDef();

        int GetInputChannelMin();

        int GetInputChannelMax();

        int GetInputChannelIndex(string id);

        ChannelInterface GetInputChannel(int index);

        ChannelInterface GetInputChannel(string id);

        /// <summary>
        /// Unlike capture and render blocks, channels here are added and removed without naming
        /// one.
        /// </summary>
        int AddInputChannel();

        int RemoveInputChannel();

        int GetOutputChannelCount();

        int GetOutputChannelDef();

        int GetOutputChannelMin();

        int GetOutputChannelMax();

        int GetOutputChannelIndex(string id);

        ChannelInterface GetOutputChannel(int index);

        ChannelInterface GetOutputChannel(string id);

        int AddOutputChannel();

        int RemoveOutputChannel();

        int GetParameterCount();

        ParameterInterface GetParameter(string id);

        ParameterInterface GetParameter(int index);

        event GraphNotificationEventHandler? GraphNotification;
    }

    /// <summary>
    /// A filter library, identified like a block, that reports its version and path.
    /// </summary>
    public interface FilterLibraryInterface : BlockInterface
    {
        void Release();

        string GetVersion();

        string GetPath();
    }

    /// <summary>
    /// Managed graph notification: a code plus an hvalue and an lvalue, each nullable.
    /// </summary>
    public delegate void GraphNotificationEventHandler(string? code, string? hvalue, string? lvalue);

    /// <summary>
    /// The id may be null and the name may not; block, channel, parameter, sample format and wire
    /// interfaces all expose both.
    /// </summary>
    public interface IdInterface
    {
        string? GetId();

        string GetName();
    }

    /// <summary>
    /// Native callbacks use Cdecl and pass text as char pointers, which in C# point to 16-bit
    /// UTF-16 units, so the native side passes wide-character strings.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeDriverNotificationEventHandler(
        char* strcod,
        char* strval);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeGraphNotificationEventHandler(
        char* strcod,
        char* strhval,
        char* strlval);

    /// <summary>
    /// indexes points at indexCount ints. The XY wrapper shows the pattern of copying them into a managed
    /// array of length indexCount before raising.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueB1ChangedEventHandler(
        [MarshalAs(UnmanagedType.U1)] bool value,
        int* indexes,
        int indexCount);

    /// <summary>
    /// Untyped native change callback: an id string plus a raw data pointer with a size; its
    /// managed form carries an object array instead.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueChangedEventHandler(
        char* id,
        void* rawdata,
        int size);

    /// <summary>
    /// Typed callbacks name their value type by a suffix giving its size in bytes: F4 float, F8
    /// double, I1 to I8 signed, U1 to U8 unsigned, and B1 a one-byte bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueF4ChangedEventHandler(
        float value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueF8ChangedEventHandler(
        double value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueI1ChangedEventHandler(
        sbyte value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueI2ChangedEventHandler(
        short value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueI4ChangedEventHandler(
        int value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueI8ChangedEventHandler(
        long value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueU1ChangedEventHandler(
        byte value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueU2ChangedEventHandler(
        ushort value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueU4ChangedEventHandler(
        uint value,
        int* indexes,
        int indexCount);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueU8ChangedEventHandler(
        ulong value,
        int* indexes,
        int indexCount);

    /// <summary>
    /// Same shape as the I4 callback: an int value with indexCount indexes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void NativeParameterValueXYChangedEventHandler(
        int value,
        int* indexes,
        int indexCount);

    /// <summary>
    /// Takes only a long counter, so unlike the other native callbacks it needs no unsafe context.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NativeSynchEventHandler(long counter);

    /// <summary>
    /// Each typed parameter interface pairs SetValue and a ref GetValue for one element type, both
    /// addressed by an index array, with a change event of the same shape.
    /// </summary>
    public interface ParameterB1Interface
    {
        int SetValue([MarshalAs(UnmanagedType.U1)] bool value, int[] indexes);

        int GetValue(ref bool value, int[] indexes);

        event ParameterValueB1ChangedEventHandler? ParameterValueB1Changed;
    }

    public interface ParameterF4Interface
    {
        int SetValue(float value, int[] indexes);

        int GetValue(ref float value, int[] indexes);

        event ParameterValueF4ChangedEventHandler? ParameterValueF4Changed;
    }

    public interface ParameterF8Interface
    {
        int SetValue(double value, int[] indexes);

        int GetValue(ref double value, int[] indexes);

        event ParameterValueF8ChangedEventHandler? ParameterValueF8Changed;
    }

    public interface ParameterI1Interface
    {
        int SetValue(sbyte value, int[] indexes);

        int GetValue(ref sbyte value, int[] indexes);

        event ParameterValueI1ChangedEventHandler? ParameterValueI1Changed;
    }

    public interface ParameterI2Interface
    {
        int SetValue(short value, int[] indexes);

        int GetValue(ref short value, int[] indexes);

        event ParameterValueI2ChangedEventHandler? ParameterValueI2Changed;
    }

    public interface ParameterI4Interface
    {
        int SetValue(int value, int[] indexes);

        int GetValue(ref int value, int[] indexes);

        event ParameterValueI4ChangedEventHandler? ParameterValueI4Changed;
    }

    public interface ParameterI8Interface
    {
        int SetValue(long value, int[] indexes);

        int GetValue(ref long value, int[] indexes);

        event ParameterValueI8ChangedEventHandler? ParameterValueI8Changed;
    }

    /// <summary>
    /// Type-independent view of a parameter: descriptive strings, a base type name, a rank as an
    /// int array, and value access through object arrays.
    /// </summary>
    public interface ParameterInterface : IdInterface
    {
        string? GetDescription();

        string? GetLabel();

        string GetBaseType();

        int[] GetRank();

        string? GetOptions();

        int SetValues(object?[] rawdata);

        object?[] GetValues();

        event ParameterValueChangedEventHandler? ParameterValueChanged;
    }

    public interface ParameterU1Interface
    {
        int SetValue(byte value, int[] indexes);

        int GetValue(ref byte value, int[] indexes);

        event ParameterValueU1ChangedEventHandler? ParameterValueU1Changed;
    }

    public interface ParameterU2Interface
    {
        int SetValue(ushort value, int[] indexes);

        int GetValue(ref ushort value, int[] indexes);

        event ParameterValueU2ChangedEventHandler? ParameterValueU2Changed;
    }

    public interface ParameterU4Interface
    {
        int SetValue(uint value, int[] indexes);

        int GetValue(ref uint value, int[] indexes);

        event ParameterValueU4ChangedEventHandler? ParameterValueU4Changed;
    }

    public interface ParameterU8Interface
    {
        int SetValue(ulong value, int[] indexes);

        int GetValue(ref ulong value, int[] indexes);

        event ParameterValueU8ChangedEventHandler? ParameterValueU8Changed;
    }

    public delegate void ParameterValueB1ChangedEventHandler([MarshalAs(UnmanagedType.U1)] bool value, int[] indexes);

    /// <summary>
    /// Unlike the typed change delegates, this one carries the parameter id and an object array in
    /// place of a value and indexes.
    /// </summary>
    public delegate void ParameterValueChangedEventHandler(string? id, object?[] rawdata);

    public delegate void ParameterValueF4ChangedEventHandler(float value, int[] indexes);

    public delegate void ParameterValueF8ChangedEventHandler(double value, int[] indexes);

    public delegate void ParameterValueI1ChangedEventHandler(sbyte value, int[] indexes);

    public delegate void ParameterValueI2ChangedEventHandler(short value, int[] indexes);

    public delegate void ParameterValueI4ChangedEventHandler(int value, int[] indexes);

    public delegate void ParameterValueI8ChangedEventHandler(long value, int[] indexes);

    public delegate void ParameterValueU1ChangedEventHandler(byte value, int[] indexes);

    public delegate void ParameterValueU2ChangedEventHandler(ushort value, int[] indexes);

    public delegate void ParameterValueU4ChangedEventHandler(uint value, int[] indexes);

    public delegate void ParameterValueU8ChangedEventHandler(ulong value, int[] indexes);

    public delegate void ParameterValueXYChangedEventHandler(int value, int[] indexes);

    /// <summary>
    /// Same signatures as ParameterI4Interface, but with its own delegate type for the change
    /// event.
    /// </summary>
    public interface ParameterXYInterface
    {
        int SetValue(int value, int[] indexes);

        int GetValue(ref int value, int[] indexes);

        event ParameterValueXYChangedEventHandler? ParameterValueXYChanged;
    }

    /// <summary>
    /// Render mirrors capture on the input side, and its channel lookups may return null.
    /// </summary>
    public interface RenderInterface : BlockInterface
    {
        int GetInputChannelCount();

        int GetInputChannelDef();

        int GetInputChannelMin();

        int GetInputChannelMax();

        int GetInputChannelIndex(string id);

        ChannelInterface? GetInputChannel(int index);

        ChannelInterface? GetInputChannel(string id);

        int AddInputChannel();

        int RemoveInputChannel(string id);

        int RemoveInputChannel(int index);

        [return: MarshalAs(UnmanagedType.U1)]
        bool IsSelected();

        event GraphNotificationEventHandler? GraphNotification;
    }

    /// <summary>
    /// Reports its sample rate and bits per sample as ints, with the id and name coming from
    /// IdInterface.
    /// </summary>
    public interface SampleFormatInterface : IdInterface
    {
        int GetSampleRate();

        int GetBitsPerSample();
    }

    public delegate void SynchEventHandler(long counter);

    /// <summary>
    /// A wire's ends may report no block, while its channels are declared non-null.
    /// </summary>
    public interface WireInterface : IdInterface
    {
        void Release();

        BlockInterface? GetSource();

        ChannelInterface GetSourceChannel();

        BlockInterface? GetSink();

        ChannelInterface GetSinkChannel();
    }
}
