using System;
using System.Reflection;

namespace DravoNix
{
    public class SampleFormatItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object sampleFormatObject;
        private readonly Type idInterfaceType;
        private readonly Type sampleFormatInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return sampleFormatObject;
            }
        }

        public SampleFormatItem(Assembly frameworkAssembly, object sampleFormatObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.sampleFormatObject = sampleFormatObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            sampleFormatInterfaceType = frameworkAssembly.GetType("aw.engine.SampleFormatInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                            BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                            null,                                        
                                            this.sampleFormatObject,
                                            null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                               BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                               null,
                                               this.sampleFormatObject,
                                               null);
        }

        public int GetSampleRate(out int sampleRate)
        {
            try
            {
                sampleRate = (int)sampleFormatInterfaceType.InvokeMember("GetSampleRate",
                                                BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                null,
                                                sampleFormatObject,
                                                null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                sampleRate = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetBitsPerSample(out int bitsPerSample)
        {
            try
            {
                bitsPerSample = (int)sampleFormatInterfaceType.InvokeMember("GetBitsPerSample",
                                                BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                null,
                                                sampleFormatObject,
                                                null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                bitsPerSample = -1;
                return ex.HResult;
            }

            return 0;
        }
    }

    public class ChannelItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object channelObject;
        private readonly Type idInterfaceType;
        private readonly Type channelInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return channelObject;
            }
        }

        public ChannelItem(Assembly frameworkAssembly, object channelObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.channelObject = channelObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            channelInterfaceType = frameworkAssembly.GetType("aw.engine.ChannelInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                            BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                            null,
                                            this.channelObject,
                                            null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                               BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                               null,
                                               this.channelObject,
                                               null);
        }
    }

    public class CaptureItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object captureObject;
        private readonly Type idInterfaceType;
        private readonly Type captureInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return captureObject;
            }
        }

        public CaptureItem(Assembly frameworkAssembly, object captureObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.captureObject = captureObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            captureInterfaceType = frameworkAssembly.GetType("aw.engine.CaptureInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                                BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                null,
                                                this.captureObject,
                                                null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                                   BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                   null,
                                                   this.captureObject,
                                                   null);
        }

        public int GetOutputChannelCount(out int count)
        {
            try
            {
                count = (int)captureInterfaceType.InvokeMember("GetOutputChannelCount",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                count = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelDef(out int def)
        {
            try
            {
                def = (int)captureInterfaceType.InvokeMember("GetOutputChannelDef",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                def = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelMin(out int min)
        {
            try
            {
                min = (int)captureInterfaceType.InvokeMember("GetOutputChannelMin",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                min = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelMax(out int max)
        {
            try
            {
                max = (int)captureInterfaceType.InvokeMember("GetOutputChannelMax",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                max = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelIndex(string id, out int index)
        {
            try
            {
                index = (int)captureInterfaceType.InvokeMember("GetOutputChannelIndex",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        new object[] { id });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                index = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannel(string id, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = captureInterfaceType.InvokeMember("GetOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        new object[] { id });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannel(int index, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = captureInterfaceType.InvokeMember("GetOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        captureObject,
                                                        new object[] { index });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int IsSelected(out bool isSelected)
        {
            try
            {
                isSelected = (bool)captureInterfaceType.InvokeMember("IsSelected",
                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                        null,
                                        captureObject,
                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                isSelected = false;
                return ex.HResult;
            }

            return 0;
        }
    }

    public class RenderItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object renderObject;
        private readonly Type idInterfaceType;
        private readonly Type renderInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return renderObject;
            }
        }

        public RenderItem(Assembly frameworkAssembly, object renderObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.renderObject = renderObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            renderInterfaceType = frameworkAssembly.GetType("aw.engine.RenderInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                            BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                            null,
                                            this.renderObject,
                                            null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                               BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                               null,
                                               this.renderObject,
                                               null);
        }

        public int GetInputChannelCount(out int count)
        {
            try
            {
                count = (int)renderInterfaceType.InvokeMember("GetInputChannelCount",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                count = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelDef(out int def)
        {
            try
            {
                def = (int)renderInterfaceType.InvokeMember("GetInputChannelDef",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                def = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelMin(out int min)
        {
            try
            {
                min = (int)renderInterfaceType.InvokeMember("GetInputChannelMin",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                min = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelMax(out int max)
        {
            try
            {
                max = (int)renderInterfaceType.InvokeMember("GetInputChannelMax",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                max = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelIndex(string id, out int index)
        {
            try
            {
                index = (int)renderInterfaceType.InvokeMember("GetInputChannelIndex",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        new object[] { id });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                index = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannel(string id, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = renderInterfaceType.InvokeMember("GetInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        new object[] { id });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannel(int index, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = renderInterfaceType.InvokeMember("GetInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        renderObject,
                                                        new object[] { index });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int IsSelected(out bool isSelected)
        {
            try
            {
                isSelected = (bool)renderInterfaceType.InvokeMember("IsSelected",
                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                        null,
                                        renderObject,
                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                isSelected = false;
                return ex.HResult;
            }

            return 0;
        }
    }

    public class FilterLibraryItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object filterLibraryObject;
        private readonly Type idInterfaceType;
        private readonly Type filterLibraryInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return filterLibraryObject;
            }
        }

        public FilterLibraryItem(Assembly frameworkAssembly, object filterLibraryObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.filterLibraryObject = filterLibraryObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            filterLibraryInterfaceType = frameworkAssembly.GetType("aw.engine.FilterLibraryInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                            BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                            null,
                                            this.filterLibraryObject,
                                            null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                               BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                               null,
                                               this.filterLibraryObject,
                                               null);
        }

        public int GetVersion(out string version)
        {
            try
            {
                version = (string)filterLibraryInterfaceType.InvokeMember("GetVersion",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterLibraryObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                version = string.Empty;
                return ex.HResult;
            }

            return 0;
        }

        public int GetPath(out string path)
        {
            try
            {
                path = (string)filterLibraryInterfaceType.InvokeMember("GetPath",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterLibraryObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                path = string.Empty;
                return ex.HResult;
            }

            return 0;
        }
    }

    public class FilterItem
    {
        private readonly Assembly frameworkAssembly;
        private readonly object filterObject;
        private readonly Type idInterfaceType;
        private readonly Type filterInterfaceType;

        public string Id { get; private set; }
        public string Name { get; private set; }

        public object Instance
        {
            get
            {
                return filterObject;
            }
        }

        public FilterItem(Assembly frameworkAssembly, object filterObject)
        {
            this.frameworkAssembly = frameworkAssembly;
            this.filterObject = filterObject;

            idInterfaceType = frameworkAssembly.GetType("aw.engine.IdInterface");
            filterInterfaceType = frameworkAssembly.GetType("aw.engine.FilterInterface");

            Id = (string)idInterfaceType.InvokeMember("GetId",
                                            BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                            null,
                                            this.filterObject,
                                            null);
            Name = (string)idInterfaceType.InvokeMember("GetName",
                                               BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                               null,
                                               this.filterObject,
                                               null);
        }

        public int GetLibraryId(out string libraryId)
        {
            try
            {
                libraryId = (string)filterInterfaceType.InvokeMember("GetLibraryId",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                libraryId = string.Empty;
                return ex.HResult;
            }

            return 0;
        }

        public int GetLibraryName(out string libraryName)
        {
            try
            {
                libraryName = (string)filterInterfaceType.InvokeMember("GetLibraryName",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                libraryName = string.Empty;
                return ex.HResult;
            }

            return 0;
        }

        public int GetLibraryVersion(out string libraryVersion)
        {
            try
            {
                libraryVersion = (string)filterInterfaceType.InvokeMember("GetLibraryVersion",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                libraryVersion = string.Empty;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelCount(out int count)
        {
            try
            {
                count = (int)filterInterfaceType.InvokeMember("GetInputChannelCount",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                count = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelDef(out int def)
        {
            try
            {
                def = (int)filterInterfaceType.InvokeMember("GetInputChannelDef",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                def = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelMin(out int min)
        {
            try
            {
                min = (int)filterInterfaceType.InvokeMember("GetInputChannelMin",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                min = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelMax(out int max)
        {
            try
            {
                max = (int)filterInterfaceType.InvokeMember("GetInputChannelMax",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                max = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannelIndex(string id, out int index)
        {
            try
            {
                index = (int)filterInterfaceType.InvokeMember("GetInputChannelIndex",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { id });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                index = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannel(string id, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = filterInterfaceType.InvokeMember("GetInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { id });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int GetInputChannel(int index, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = filterInterfaceType.InvokeMember("GetInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { index });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int AddInputChannel()
        {
            try
            {
                return (int)filterInterfaceType.InvokeMember("AddInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
        }

        public int RemoveInputChannel()
        {
            try
            {
                return (int)filterInterfaceType.InvokeMember("RemoveInputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
        }

        public int GetOutputChannelCount(out int count)
        {
            try
            {
                count = (int)filterInterfaceType.InvokeMember("GetOutputChannelCount",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                count = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelDef(out int def)
        {
            try
            {
                def = (int)filterInterfaceType.InvokeMember("GetOutputChannelDef",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                def = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelMin(out int min)
        {
            try
            {
                min = (int)filterInterfaceType.InvokeMember("GetOutputChannelMin",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                min = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelMax(out int max)
        {
            try
            {
                max = (int)filterInterfaceType.InvokeMember("GetOutputChannelMax",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                max = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannelIndex(string id, out int index)
        {
            try
            {
                index = (int)filterInterfaceType.InvokeMember("GetOutputChannelIndex",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { id });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                index = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannel(string id, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = filterInterfaceType.InvokeMember("GetOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { id });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int GetOutputChannel(int index, out ChannelItem channelItem)
        {
            try
            {
                var channelObject = filterInterfaceType.InvokeMember("GetOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { index });
                channelItem = new ChannelItem(frameworkAssembly, channelObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                channelItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int AddOutputChannel()
        {
            try
            {
                return (int)filterInterfaceType.InvokeMember("AddOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
        }

        public int RemoveOutputChannel()
        {
            try
            {
                return (int)filterInterfaceType.InvokeMember("RemoveOutputChannel",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ex.HResult;
            }
        }

        public int GetParameterCount(out int count)
        {
            try
            {
                count = (int)filterInterfaceType.InvokeMember("GetParameterCount",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                count = -1;
                return ex.HResult;
            }

            return 0;
        }

        public int GetParameter(int index, out ParameterItem parameterItem)
        {
            try
            {
                var parameterObject = filterInterfaceType.InvokeMember("GetParameter",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { index });
                parameterItem = new ParameterItem(frameworkAssembly, parameterObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                parameterItem = null;
                return ex.HResult;
            }

            return 0;
        }

        public int GetParameter(string id, out ParameterItem parameterItem)
        {
            try
            {
                var parameterObject = filterInterfaceType.InvokeMember("GetParameter",
                                                        BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                                                        null,
                                                        filterObject,
                                                        new object[] { id });
                parameterItem = new ParameterItem(frameworkAssembly, parameterObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                parameterItem = null;
                return ex.HResult;
            }

            return 0;
        }
    }
}
