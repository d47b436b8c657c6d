/*
 * Wraps objects from a framework assembly passed in by the caller and reaches them only through
 * reflection. Each wrapper looks up the framework's interface types by name in that assembly and
 * reads the object's id and name once at construction. It then forwards calls by invoking public
 * instance methods of those interfaces on the wrapped object. Wire wrappers return new block and
 * channel wrappers around the handles the framework returns, and parameter wrappers relay the
 * framework's value-change event through their own event. Constructors do not catch, so a missing
 * type or a failing call there propagates to the caller.
 */
using System;
using System.Reflection;

namespace DravoNix
{
    public class ParameterItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object parameterObject;

        private readonly Type idInterfaceType;
        private readonly Type parameterInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }
        public object Instance { get => parameterObject; }

        /// <summary>
        /// Raised with the id and values the framework passes whenever the wrapped parameter
        /// reports a change.
        /// </summary>
        public delegate void ParameterValueChangedEventHandler(string id, object[] values);
        public event ParameterValueChangedEventHandler ParameterValueChangedEvent;

        public ParameterItem(Assembly frameworkAssembly, object parameterObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.parameterObject = parameterObject;

            // GetType returns null when the name is not in the assembly; the InvokeMember calls
            // below then throw out of the constructor.
            this.idInterfaceType = this.frameworkAssembly.GetType("aw.engine.IdInterface");
            this.parameterInterfaceType = this.frameworkAssembly.GetType("aw.engine.ParameterInterface");

            // Id and Name are read only here and are not refreshed later.
            this.Id = (string)this.idInterfaceType.InvokeMember("GetId", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            this.Name = (string)this.idInterfaceType.InvokeMember("GetName", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);

            // Subscribes to the framework event with a delegate of the event's own handler type,
            // bound by name to OnParameterValueChanged. The handler type must be compatible with a
            // void method taking (string, object[]), or CreateDelegate throws.
            var parameterValueChangedEvent = this.parameterInterfaceType.GetEvent("ParameterValueChanged");
            var handler = Delegate.CreateDelegate(parameterValueChangedEvent.EventHandlerType, this, "OnParameterValueChanged");
            parameterValueChangedEvent.AddEventHandler(this.parameterObject, handler);
        }

        /// <summary>
        /// Forwards each framework notification unchanged; with no subscribers nothing happens.
        /// </summary>
        public void OnParameterValueChanged(string id, object[] values)
        {
            ParameterValueChangedEvent?.Invoke(id, values);
        }

        /// <summary>
        /// Returns 0 with the framework's string, or the exception's HResult with an empty string.
        /// An exception raised inside the framework method arrives wrapped by reflection, so the
        /// HResult is the wrapper's, not the inner exception's.
        /// </summary>
        public int GetDescription(out string description)
        {
            try
            {
                description = (string)this.parameterInterfaceType.InvokeMember("GetDescription", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                description = string.Empty;
                return ex.HResult;
            }
            return 0;
        }

        public int GetLabel(out string label)
        {
            try
            {
                label = (string)this.parameterInterfaceType.InvokeMember("GetLabel", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                label = string.Empty;
                return ex.HResult;
            }
            return 0;
        }

        public int GetBaseType(out string baseType)
        {
            try
            {
                baseType = (string)this.parameterInterfaceType.InvokeMember("GetBaseType", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                baseType = string.Empty;
                return ex.HResult;
            }
            return 0;
        }

        /// <summary>
        /// On failure rank stays null rather than empty, unlike the string getters. A result that
        /// is not an int[] fails the cast and is reported the same way.
        /// </summary>
        public int GetRank(out int[] rank)
        {
            rank = null;
            try
            {
                rank = (int[])this.parameterInterfaceType.InvokeMember("GetRank", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
            return 0;
        }

        public int GetOptions(out string options)
        {
            try
            {
                options = (string)this.parameterInterfaceType.InvokeMember("GetOptions", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                options = string.Empty;
                return ex.HResult;
            }
            return 0;
        }

        /// <summary>
        /// The values array goes inside a new object[], so the framework method receives the whole
        /// array as its single parameter instead of one argument per element. On success the
        /// framework's own int is returned as is, so its codes share a range with the HResult
        /// values returned on failure.
        /// </summary>
        public int SetValues(params object[] values)
        {
            try
            {
                return (int)this.parameterInterfaceType.InvokeMember("SetValues", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, new object[] { values });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
        }

        /// <summary>
        /// Whatever array the caller passes in is dropped: values is set to null first and stays
        /// null on failure.
        /// </summary>
        public int GetValues(ref object[] values)
        {
            values = null;
            try
            {
                values = (object[])this.parameterInterfaceType.InvokeMember("GetValues", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.parameterObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
            return 0;
        }
    }

    public class WireItem
    {
        /// <summary>
        /// Kept so that the endpoint wrappers built by the getters use the same assembly.
        /// </summary>
        private readonly Assembly frameworkAssembly;
        private readonly object wireObject;

        private readonly Type idInterfaceType;
        private readonly Type wireInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }
        public object Instance { get => wireObject; }

        public WireItem(Assembly frameworkAssembly, object wireObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.wireObject = wireObject;

            this.idInterfaceType = this.frameworkAssembly.GetType("aw.engine.IdInterface");
            this.wireInterfaceType = this.frameworkAssembly.GetType("aw.engine.WireInterface");

            this.Id = (string)this.idInterfaceType.InvokeMember("GetId", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
            this.Name = (string)this.idInterfaceType.InvokeMember("GetName", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
        }

        public int Release()
        {
            try
            {
                // Release is invoked as an instance member on this particular wire object.
                this.wireInterfaceType.InvokeMember("Release", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Each call wraps the returned handle in a new BlockItem, so two calls give distinct
        /// wrappers around the same handle. The BlockItem constructor itself calls into the
        /// framework, so its failures, such as on a null handle, are caught here too and leave
        /// source null.
        /// </summary>
        public int GetSource(out BlockItem source)
        {
            try
            {
                var handle = this.wireInterfaceType.InvokeMember("GetSource", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
                source = new BlockItem(frameworkAssembly, handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                source = null;
                return ex.HResult;
            }
            return 0;
        }

        /// <summary>
        /// Same pattern as GetSource, but the handle is wrapped in a ChannelItem.
        /// </summary>
        public int GetSourceChannel(out ChannelItem sourceChannel)
        {
            try
            {
                var handle = this.wireInterfaceType.InvokeMember("GetSourceChannel", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
                sourceChannel = new ChannelItem(frameworkAssembly, handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sourceChannel = null;
                return ex.HResult;
            }
            return 0;
        }

        public int GetSink(out BlockItem sink)
        {
            try
            {
                var handle = this.wireInterfaceType.InvokeMember("GetSink", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
                sink = new BlockItem(frameworkAssembly, handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sink = null;
                return ex.HResult;
            }
            return 0;
        }

        public int GetSinkChannel(out ChannelItem sinkChannel)
        {
            try
            {
                var handle = this.wireInterfaceType.InvokeMember("GetSinkChannel", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.wireObject, null);
                sinkChannel = new ChannelItem(frameworkAssembly, handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sinkChannel = null;
                return ex.HResult;
            }
            return 0;
        }
    }

    /// <summary>
    /// Only identifies a framework block: it exposes the id and name read at construction and the
    /// wrapped object, and makes no other calls.
    /// </summary>
    public class BlockItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object blockObject;

        private readonly Type idInterfaceType;
        private readonly Type blockInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }
        public object Instance { get => blockObject; }

        public BlockItem(Assembly frameworkAssembly, object blockObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.blockObject = blockObject;

            this.idInterfaceType = this.frameworkAssembly.GetType("aw.engine.IdInterface");
            this.blockInterfaceType = this.frameworkAssembly.GetType("aw.engine.BlockInterface");

            this.Id = (string)this.idInterfaceType.InvokeMember("GetId", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.blockObject, null);
            this.Name = (string)this.idInterfaceType.InvokeMember("GetName", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, this.blockObject, null);
        }
    }
}
