/*
 * Wraps an engine assembly that is loaded from disk at run time and drives it entirely through
 * reflection, so each call becomes an int status code instead of an escaping exception. The
 * constructor resolves three types from the assembly by name. SelectEngine then fetches a static
 * engine object, and the device, format, filter, wire, buffer and playback calls all invoke
 * members on that object. FrameworkState gates each call and changes only as a result of a call.
 * SelectEngine, OpenDriver and Start move it forward, and Stop, CloseDriver and ReleaseEngine move
 * it back. Objects the engine hands out are wrapped in item classes built from the same assembly
 * and the raw engine object.
 */
using System;
using System.Reflection;
using System.IO;

namespace DravoNix {
    /// <summary>
    /// Status codes shared by the public methods: 0 means the call went through, and 1 means
    /// FrameworkState did not allow it and nothing was invoked (Start and Stop use -1 for that
    /// case). In the driver and engine selection calls, -1 means the engine's own result was
    /// nonzero. Any other value is the HResult of a caught exception, after its message is written
    /// to the console. Methods that pass an engine result straight back return whatever the engine
    /// returned.
    /// </summary>
    public class DravoNixHelper {
        private readonly string frameworkPath;

        /// <summary>
        /// Assembly loaded from the framework folder; it is also handed to each item wrapper this
        /// class builds from an engine object.
        /// </summary>
        private Assembly frameworkAssembly;
        /// <summary>
        /// Manager type whose static SelectEngine, ReleaseEngine and Engine members are invoked
        /// with a null target.
        /// </summary>
        private Type engineManagerType;
        /// <summary>
        /// Engine object read from the static Engine property after a successful SelectEngine; it
        /// is the target of every call made through engineInterfaceType and is cleared by
        /// ReleaseEngine.
        /// </summary>
        private object engineInterfaceObject;
        /// <summary>
        /// Type on which every engine-object member is looked up by name at call time; nothing is
        /// bound ahead, so a member the engine lacks shows up only when its method runs, as the
        /// HResult of the MissingMethodException InvokeMember throws.
        /// </summary>
        private Type engineInterfaceType;
        /// <summary>
        /// Type of the list object the engine's GetDriverList returns; used only inside
        /// GetDriverList to read the count, ids and names.
        /// </summary>
        private Type driverListInterfaceType;

        /// <summary>
        /// Lifecycle position: BLANK after construction, ENGINE_SELECTED after SelectEngine, READY
        /// after OpenDriver and PLAYING after Start. Only this class sets it, and forward moves
        /// happen only after the engine returns 0.
        /// </summary>
        public FrameworkStates FrameworkState { get; private set; }

        /// <summary>
        /// Combines frameworkPath with the engine file name, loads that assembly and resolves the
        /// engine types by full name. Nothing here is caught, so a failing load propagates to
        /// whoever constructs the helper. A type name the assembly lacks leaves its field null;
        /// later calls through that field then throw inside their try blocks and return that
        /// exception's HResult.
        /// </summary>
        public DravoNixHelper(string frameworkPath) {
            this.frameworkPath = frameworkPath;

            var assemblyPath = Path.Combine(frameworkPath, "aw.engine.dll");
            frameworkAssembly = Assembly.LoadFrom(assemblyPath);
            engineManagerType = frameworkAssembly.GetType("aw.engine.EngineManager");
            engineInterfaceType = frameworkAssembly.GetType("aw.engine.EngineInterface");
            driverListInterfaceType = frameworkAssembly.GetType("aw.engine.DriverListInterface");

            FrameworkState = FrameworkStates.BLANK;
        }

        ~DravoNixHelper() {
            frameworkAssembly = null;
            engineManagerType = null;
            engineInterfaceType = null;
            driverListInterfaceType = null;
        }

        #region EngineManager
        /// <summary>
        /// Calls the static SelectEngine on the manager type with the given path. Only when that
        /// call returns 0 does it read the static Engine property into engineInterfaceObject and
        /// move to ENGINE_SELECTED. Any state other than BLANK returns 1 without touching the
        /// engine, so choosing a different engine needs ReleaseEngine first.
        /// </summary>
        public int SelectEngine(string enginePath) {
            try {
                if (FrameworkState == FrameworkStates.BLANK) {
                    // The boxed result is cast to int. A result of any other type throws
                    // InvalidCastException, which the catch turns into its HResult; the same holds
                    // for every (int) cast on an InvokeMember result in this class.
                    if ((int)engineManagerType.InvokeMember("SelectEngine",
                        BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public,
                        null, null, new object[] { enginePath }) == 0) {
                        // Read only after a successful selection, so a refused path does not
                        // overwrite engineInterfaceObject.
                        engineInterfaceObject = engineManagerType.InvokeMember("Engine",
                            BindingFlags.GetProperty | BindingFlags.Static | BindingFlags.Public,
                            null, null, null);
                        FrameworkState = FrameworkStates.ENGINE_SELECTED;
                    }
                    else {
                        // Engine refused the path: the state stays BLANK and engineInterfaceObject
                        // is left as it was.
                        return -1;
                    }
                }
                else {
                    // An engine is already selected, or the helper is further along; nothing is
                    // invoked.
                    return 1;
                }
            }
            catch (Exception exception) {
                // InvokeMember wraps an exception thrown inside the engine member in
                // TargetInvocationException, so the printed message and the returned HResult are
                // those of the wrapper. The state is unchanged because its assignment comes after
                // the call.
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Allowed only in ENGINE_SELECTED, so playback must be stopped with Stop and the driver
        /// closed with CloseDriver before the engine can be released; from READY or PLAYING it
        /// returns 1. The static call's result is not read: once it returns without throwing, the
        /// engine object is dropped and the state goes back to BLANK, ready for another
        /// SelectEngine.
        /// </summary>
        public int ReleaseEngine() {
            try {
                if (FrameworkState == FrameworkStates.ENGINE_SELECTED) {
                    engineManagerType.InvokeMember("ReleaseEngine",
                        BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public,
                        null, null, null);
                    // Dropped together with the state change so this helper no longer holds the
                    // released engine object.
                    engineInterfaceObject = null;
                    FrameworkState = FrameworkStates.BLANK;
                }
                else {
                    return 1;
                }
            } catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }
        #endregion

        #region EngineInterface
        #region Interface: I.VBEngineInterfaceInterfaceDriver
        /// <summary>
        /// Unlike the other engine calls, this one accepts any state whose FrameworkStates value is
        /// at least ENGINE_SELECTED. It therefore relies on the enum's ordering, and whether READY
        /// and PLAYING also pass depends on their values there. It asks the engine for a list
        /// object, reads its count, then reads an id and a name by index for each entry. Example: a
        /// count of 3 gives GetDriverId and GetDriverName calls for 0, 1 and 2 and a three-element
        /// array; a count of 0 gives an empty array and status 0.
        /// </summary>
        public int GetDriverList(out DriverItem[] drivers) {
            try {
                if (FrameworkState >= FrameworkStates.ENGINE_SELECTED) {
                    // Instance call on the engine object; the returned list object is the target
                    // of every read below and is not kept after this method returns.
                    object driverListInterfaceObject = engineInterfaceType.InvokeMember("GetDriverList",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);

                    int driverCount = (int)driverListInterfaceType.InvokeMember("GetDriverCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, driverListInterfaceObject, null);

                    // The array is sized from the engine's count before any entry is read; a
                    // negative count makes the allocation throw OverflowException, which lands in
                    // the catch.
                    drivers = new DriverItem[driverCount];

                    for (int i = 0; i < driverCount; i++) {
                        // Each index is boxed as an int, and id and name come from two separate
                        // engine calls with the same index.
                        string driverId = (string)driverListInterfaceType.InvokeMember("GetDriverId",
                            BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                             null, driverListInterfaceObject, new object[] { i });
                        string driverName = (string)driverListInterfaceType.InvokeMember("GetDriverName",
                            BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                             null, driverListInterfaceObject, new object[] { i });

                        drivers[i] = new DriverItem(driverId, driverName);
                    }
                }
                else {
                    drivers = null;
                    return 1;
                }
            } catch (Exception exception) {
                Console.WriteLine(exception.Message);
                // If any read throws part-way through the loop, the partly filled array is
                // discarded and the caller gets null.
                drivers = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Opens the driver with the given id on the selected engine. Only ENGINE_SELECTED is
        /// accepted, so a second open without CloseDriver returns 1. A nonzero engine result
        /// returns -1 and leaves the state at ENGINE_SELECTED.
        /// </summary>
        public int OpenDriver(string driverId) {
            try {
                if (FrameworkState == FrameworkStates.ENGINE_SELECTED) {
                    if ((int)engineInterfaceType.InvokeMember("OpenDriver",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, new object[] { driverId }) == 0) {
                        // READY is the state every device, format, filter, wire, buffer and Start
                        // call below requires.
                        FrameworkState = FrameworkStates.READY;
                    }
                    else {
                        return -1;
                    }
                }
                else {
                    return 1;
                }
            } catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Accepted only from READY, so playback has to be stopped with Stop before a driver can be
        /// closed; in PLAYING it returns 1. An engine result of 0 moves back to ENGINE_SELECTED,
        /// after which ReleaseEngine or another OpenDriver is possible; otherwise it returns -1 and
        /// stays READY.
        /// </summary>
        public int CloseDriver() {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    if ((int)engineInterfaceType.InvokeMember("CloseDriver",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, null) == 0) {
                        FrameworkState = FrameworkStates.ENGINE_SELECTED;
                    }
                    else {
                        return -1;
                    }
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }

        #endregion
        #region Interface: I.VBEngineInterfaceInterfaceCapture
        /// <summary>
        /// Reads the engine's capture device count. Like every getter with an out count here, it
        /// sets count to -1 whenever the status is not 0, so check the status before using count as
        /// a loop bound.
        /// </summary>
        public int GetInputDeviceCount(out int count) {
            try {
                // Exact match on READY: in PLAYING this and every other READY-gated method returns
                // 1 without calling the engine, so devices, formats, filters, wires and buffer
                // size are handled only while not playing.
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetInputDeviceCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Fetches the capture object at index and wraps it, together with the assembly, in a
        /// CaptureItem. The index goes to the engine unchecked. If the CaptureItem constructor
        /// throws, the catch also applies, and captureItem is null.
        /// </summary>
        public int GetInputDevice(int index, out CaptureItem captureItem) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object captureInterfaceObject = engineInterfaceType.InvokeMember("GetInputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    // The helper keeps no reference to the item, and each call builds a fresh
                    // CaptureItem even for an index it has already fetched.
                    captureItem = new CaptureItem(frameworkAssembly, captureInterfaceObject);
                }
                else {
                    captureItem = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                captureItem = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Pass-through: the engine's own int result is returned as is, so a 0 or 1 here may come
        /// from the engine rather than from this class's state check. The code alone cannot tell
        /// these two cases apart.
        /// </summary>
        public int SelectInputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("SelectInputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Same gating and pass-through result as SelectInputDevice, naming the device by id.
        /// </summary>
        public int ReleaseInputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("ReleaseInputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Boxes the five arguments in declaration order. The engine member is bound by name and by
        /// the runtime types of the arguments, so changing a parameter's type or order here changes
        /// which engine member matches. If none matches, the call returns the
        /// MissingMethodException's HResult. The three channel values are forwarded without any
        /// range check.
        /// </summary>
        public int CreateInputDevice(string id, string name, int defChannels, int minChannels, int maxChannels) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("CreateInputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id, name, defChannels, minChannels, maxChannels });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Removes a capture device by id; the engine result is returned unchanged, and no state
        /// changes.
        /// </summary>
        public int DestroyInputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("DestroyInputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }
        #endregion
        #region Interface: I.VBEngineInterfaceInterfaceRender
        /// <summary>
        /// Render-side counterpart of GetInputDeviceCount, with count set to -1 on every nonzero
        /// status.
        /// </summary>
        public int GetOutputDeviceCount(out int count) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetOutputDeviceCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Wraps the render object at index in a RenderItem. A RenderItem obtained here is what two
        /// of the CreateWire overloads accept as a sink.
        /// </summary>
        public int GetOutputDevice(int index, out RenderItem renderItem) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object renderInterfaceObject = engineInterfaceType.InvokeMember("GetOutputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    renderItem = new RenderItem(frameworkAssembly, renderInterfaceObject);
                }
                else {
                    renderItem = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                renderItem = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Render-side pass-through: as with SelectInputDevice, a 0 or 1 may be the engine's own
        /// value.
        /// </summary>
        public int SelectOutputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("SelectOutputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Engine result returned unchanged; only READY reaches the engine.
        /// </summary>
        public int ReleaseOutputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("ReleaseOutputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Same argument boxing and overload matching as CreateInputDevice, against the engine's
        /// CreateOutputDevice.
        /// </summary>
        public int CreateOutputDevice(string id, string name, int defChannels, int minChannels, int maxChannels) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("CreateOutputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id, name, defChannels, minChannels, maxChannels });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Removes a render device by id and returns the engine's result as is.
        /// </summary>
        public int DestroyOutputDevice(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("DestroyOutputDevice",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }
        #endregion
        #region Interface: I.VBEngineInterfaceInterfaceSampleFormat
        /// <summary>
        /// Sample format count, read in READY only; count is -1 whenever the status is nonzero.
        /// </summary>
        public int GetSampleFormatCount(out int count) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetSampleFormatCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Two overloads share the engine member name. Here the argument is a boxed int and in the
        /// other it is a string, which lets InvokeMember's default binder pick the matching engine
        /// overload by runtime type.
        /// </summary>
        public int GetSampleFormat(int index, out SampleFormatItem sampleFormat) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object sampleFormatInterfaceObject = engineInterfaceType.InvokeMember("GetSampleFormat",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    sampleFormat = new SampleFormatItem(frameworkAssembly, sampleFormatInterfaceObject);
                }
                else {
                    sampleFormat = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                sampleFormat = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Looks the format up by id instead of by position. Otherwise it is identical to the index
        /// overload, including the null out value on any nonzero status.
        /// </summary>
        public int GetSampleFormat(string id, out SampleFormatItem sampleFormat) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object sampleFormatInterfaceObject = engineInterfaceType.InvokeMember("GetSampleFormat",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                    sampleFormat = new SampleFormatItem(frameworkAssembly, sampleFormatInterfaceObject);
                }
                else {
                    sampleFormat = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                sampleFormat = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Calls the engine's parameterless QuerySampleFormat and wraps its result like the two
        /// getters. Which format comes back is decided by the engine, not here.
        /// </summary>
        public int QuerySampleFormat(out SampleFormatItem sampleFormat) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object sampleFormatInterfaceObject = engineInterfaceType.InvokeMember("QuerySampleFormat",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                    sampleFormat = new SampleFormatItem(frameworkAssembly, sampleFormatInterfaceObject);
                }
                else {
                    sampleFormat = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                sampleFormat = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Engine result returned unchanged; this class's state is not altered by selecting a
        /// format.
        /// </summary>
        public int SelectSampleFormat(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("SelectSampleFormat",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }
        #endregion
        #region I.VBEngineInterfaceInterfaceEngine
        /// <summary>
        /// READY only, so the size cannot be read while playing; bufferSize is -1 on every nonzero
        /// status.
        /// </summary>
        public int GetBufferSize(out int bufferSize) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    bufferSize = (int)engineInterfaceType.InvokeMember("GetBufferSize",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, null);
                }
                else {
                    bufferSize = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                bufferSize = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// The value goes to the engine unchecked, zero and negative sizes included, and the
        /// engine's result is the return value. To change the size after Start, call Stop first,
        /// since PLAYING returns 1.
        /// </summary>
        public int SetBufferSize(int bufferSize) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("SetBufferSize",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, new object[] { bufferSize });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Starts processing on an open driver and moves READY to PLAYING when the engine returns
        /// 0. A wrong state returns -1 here, not the 1 most other methods use for that case.
        /// </summary>
        public int Start() {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    if ((int)engineInterfaceType.InvokeMember("Start",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, null) == 0) {
                        FrameworkState = FrameworkStates.PLAYING;
                    }
                }
                else {
                    return -1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Accepted only from PLAYING. An engine result of 0 returns to READY, which again allows
        /// the configuration calls and CloseDriver. As with Start, a wrong state yields -1.
        /// </summary>
        public int Stop() {
            try {
                if (FrameworkState == FrameworkStates.PLAYING) {
                    if ((int)engineInterfaceType.InvokeMember("Stop",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, engineInterfaceObject, null) == 0) {
                        FrameworkState = FrameworkStates.READY;
                    }
                }
                else {
                    return -1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
            return 0;
        }
        #endregion
        #region Interface: I.VBEngineInterfaceInterfaceFilters
        /// <summary>
        /// Filter library count, read in READY only; count is -1 whenever the status is nonzero.
        /// </summary>
        public int GetFilterLibraryCount(out int count) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetFilterLibraryCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Wraps the library object found by position in a FilterLibraryItem.
        /// </summary>
        public int GetFilterLibrary(int index, out FilterLibraryItem filterLibrary) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object filterLibraryInterfaceObject = engineInterfaceType.InvokeMember("GetFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    filterLibrary = new FilterLibraryItem(frameworkAssembly, filterLibraryInterfaceObject);
                }
                else {
                    filterLibrary = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                filterLibrary = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Same lookup by id; the string argument selects the engine's other GetFilterLibrary
        /// overload.
        /// </summary>
        public int GetFilterLibrary(string id, out FilterLibraryItem filterLibrary) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object filterLibraryInterfaceObject = engineInterfaceType.InvokeMember("GetFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                    filterLibrary = new FilterLibraryItem(frameworkAssembly, filterLibraryInterfaceObject);
                }
                else {
                    filterLibrary = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                filterLibrary = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Hands a file path to the engine's test member and returns its result. This class does
        /// not check the path and does not add the library.
        /// </summary>
        public int TestFilterLibrary(string path) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("TestFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { path });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// The path is forwarded unchecked. This class keeps no list of libraries, so every later
        /// count or lookup goes back to the engine.
        /// </summary>
        public int AddFilterLibrary(string path) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("AddFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { path });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Removes by position, while the string overload removes by id. Both send one boxed
        /// argument, so the binder tells them apart by its runtime type.
        /// </summary>
        public int RemoveFilterLibrary(int index) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("RemoveFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Removes by id; the engine's result is returned unchanged.
        /// </summary>
        public int RemoveFilterLibrary(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("RemoveFilterLibrary",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }

        /// <summary>
        /// Count of filters known to the engine; count is -1 whenever the status is nonzero.
        /// </summary>
        public int GetFilterCount(out int count) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetFilterCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Wraps the filter object at index in a FilterItem.
        /// </summary>
        public int GetFilter(int index, out FilterItem filter) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object filterInterfaceObject = engineInterfaceType.InvokeMember("GetFilter",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    filter = new FilterItem(frameworkAssembly, filterInterfaceObject);
                }
                else {
                    filter = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                filter = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Same as the index overload, but looked up by id.
        /// </summary>
        public int GetFilter(string id, out FilterItem filter) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object filterInterfaceObject = engineInterfaceType.InvokeMember("GetFilter",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                    filter = new FilterItem(frameworkAssembly, filterInterfaceObject);
                }
                else {
                    filter = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                filter = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Passes a filter library id to the engine's QueryFilter and wraps the returned object in
        /// a FilterItem. The resulting FilterItem can be a source or a sink in CreateWire.
        /// </summary>
        public int QueryFilter(string filterLibraryId, out FilterItem filter) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object filterInterfaceObject = engineInterfaceType.InvokeMember("QueryFilter",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { filterLibraryId });
                    filter = new FilterItem(frameworkAssembly, filterInterfaceObject);
                }
                else {
                    filter = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                filter = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Releases a filter by id and returns the engine's result as is.
        /// </summary>
        public int ReleaseFilter(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("ReleaseFilter",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }
        #endregion
        #region Interface: I.VBEngineInterfaceInterfaceWires
        /// <summary>
        /// Wire count; count is -1 whenever the status is nonzero.
        /// </summary>
        public int GetWireCount(out int count) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    count = (int)engineInterfaceType.InvokeMember("GetWireCount",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, null);
                }
                else {
                    count = -1;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                count = -1;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Wraps the wire object at index in a WireItem.
        /// </summary>
        public int GetWire(int index, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("GetWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { index });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Same as the index overload, but looked up by id.
        /// </summary>
        public int GetWire(string id, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("GetWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Four overloads cover the endpoint pairs capture to render, capture to filter, filter to
        /// filter and filter to render; none takes a RenderItem as a source or a CaptureItem as a
        /// sink. Each passes the wrappers' Instance objects, not the wrappers, in the order source,
        /// source channel, sink, sink channel. A null item makes its Instance read throw
        /// NullReferenceException inside the try, so the call returns that HResult with wire null.
        /// </summary>
        public int CreateWire(CaptureItem source, ChannelItem sourceChannel, RenderItem sink, ChannelItem sinkChannel, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("CreateWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { source.Instance, sourceChannel.Instance, sink.Instance, sinkChannel.Instance });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Capture source feeding a filter sink; otherwise identical to the capture-to-render
        /// overload.
        /// </summary>
        public int CreateWire(CaptureItem source, ChannelItem sourceChannel, FilterItem sink, ChannelItem sinkChannel, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("CreateWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { source.Instance, sourceChannel.Instance, sink.Instance, sinkChannel.Instance });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Filter output feeding another filter's input, which lets filters be chained.
        /// </summary>
        public int CreateWire(FilterItem source, ChannelItem sourceChannel, FilterItem sink, ChannelItem sinkChannel, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("CreateWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { source.Instance, sourceChannel.Instance, sink.Instance, sinkChannel.Instance });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Filter output feeding a render device.
        /// </summary>
        public int CreateWire(FilterItem source, ChannelItem sourceChannel, RenderItem sink, ChannelItem sinkChannel, out WireItem wire) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    object wireInterfaceObject = engineInterfaceType.InvokeMember("CreateWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { source.Instance, sourceChannel.Instance, sink.Instance, sinkChannel.Instance });
                    wire = new WireItem(frameworkAssembly, wireInterfaceObject);
                }
                else {
                    wire = null;
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                wire = null;
                return exception.HResult;
            }
            return 0;
        }


        /// <summary>
        /// Removes a wire by id and returns the engine's result. Any WireItem the caller still
        /// holds is not updated here.
        /// </summary>
        public int DestroyWire(string id) {
            try {
                if (FrameworkState == FrameworkStates.READY) {
                    return (int)engineInterfaceType.InvokeMember("DestroyWire",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                         null, engineInterfaceObject, new object[] { id });
                }
                else {
                    return 1;
                }
            }
            catch (Exception exception) {
                Console.WriteLine(exception.Message);
                return exception.HResult;
            }
        }
        #endregion
        #endregion
    }
}
