/*
 * Drives the audio engine through DravoNixHelper in a fixed order. It selects a driver library,
 * lists and opens a driver, picks a sample format and a capture device, loads a filter library,
 * queries its filter and reads its parameters. It then wires capture outputs to filter inputs,
 * starts, waits for parameter events, stops and tears down. Every helper call returns 0 on
 * success, and FrameworkState is checked after setup and after teardown. Results arrive through
 * ParameterValueChangedEvent off the test thread, so each test hands them over through a
 * ManualResetEvent with a 10 s limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DravoNix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the wizard and the RTA run on the engine through DravoNixHelper, on the built aw.engine.dll
    /// and the native stand-in of aw.core.dll next to it. One class: the engine manager holds one engine
    /// for all helpers.
    /// </summary>
    public class DravoNixHelperTests
    {
        /// <summary>
        /// Drivers and filters are found in subfolders of the test output directory, and the helper
        /// is given the same path.
        /// </summary>
        private static readonly string FrameworkPath = AppDomain.CurrentDomain.BaseDirectory;

        private static string Driver(string library)
        {
            return Path.Combine(FrameworkPath, "drivers", library);
        }

        private static string Filter(string library)
        {
            return Path.Combine(FrameworkPath, "filters", library);
        }

        /// <summary>
        /// Selects the engine, opens its first driver, the format and the capture device, and adds
        /// the filter with its inputs and parameters, as the main window and the wizard pages do.
        /// </summary>
        private static void Open(DravoNixHelper helper, string format, string filterLibrary, out CaptureItem capture, out FilterLibraryItem library, out FilterItem filter, out List<ParameterItem> parameters)
        {
            // Setup always uses the WASAPI driver library and takes the first driver, the first
            // capture device and the first filter library. Each step asserts 0, so a failure shows
            // which step refused.
            Assert.Equal(0, helper.SelectEngine(Driver("aw.driver.wasapi.dll")));
            Assert.Equal(0, helper.GetDriverList(out DriverItem[] drivers));
            Assert.Equal(0, helper.OpenDriver(drivers[0].Id));
            Assert.Equal(0, helper.SelectSampleFormat(format));
            Assert.Equal(0, helper.GetInputDevice(0, out capture));
            Assert.Equal(0, helper.SelectInputDevice(capture.Id));
            Assert.Equal(0, helper.AddFilterLibrary(Filter(filterLibrary)));
            Assert.Equal(0, helper.GetFilterLibrary(0, out library));
            Assert.Equal(0, helper.QueryFilter(library.Id, out filter));
            // Parameters are kept in the filter's index order, and the tests address them by that
            // index.
            parameters = new List<ParameterItem>();
            Assert.Equal(0, filter.GetParameterCount(out int count));
            for (int i = 0; i < count; i++)
            {
                Assert.Equal(0, filter.GetParameter(i, out ParameterItem parameter));
                parameters.Add(parameter);
            }
        }

        private static void Wire(DravoNixHelper helper, CaptureItem capture, FilterItem filter, int channel)
        {
            // The capture output and the filter input use the same index, so channel 0 feeds input
            // 0.
            Assert.Equal(0, capture.GetOutputChannel(channel, out ChannelItem source));
            Assert.Equal(0, filter.GetInputChannel(channel, out ChannelItem sink));
            Assert.Equal(0, helper.CreateWire(capture, source, filter, sink, out WireItem wire));
            // Releasing the handle does not remove the wire: it is still counted until DestroyWire
            // is called or its filter is released in Close.
            Assert.Equal(0, wire.Release());
        }

        /// <summary>
        /// Tears down in the wizard pages' order: releasing the filter takes its wires with it.
        /// </summary>
        private static void Close(DravoNixHelper helper, CaptureItem capture, FilterLibraryItem library, FilterItem filter)
        {
            Assert.Equal(0, helper.ReleaseFilter(filter.Id));
            Assert.Equal(0, helper.RemoveFilterLibrary(library.Id));
            Assert.Equal(0, helper.ReleaseInputDevice(capture.Id));
            // Once the filter, its library and the capture device are released, no wire may
            // remain.
            Assert.Equal(0, helper.GetWireCount(out int wires));
            Assert.Equal(0, wires);
            Assert.Equal(0, helper.CloseDriver());
            Assert.Equal(0, helper.ReleaseEngine());
            Assert.Equal(FrameworkStates.BLANK, helper.FrameworkState);
        }

        [Fact]
        public void RtaReportsOneLevelPerBandOfTheSelectedResolution()
        {
            DravoNixHelper helper = new DravoNixHelper(FrameworkPath);
            // The format id has the same six-digit rate and two-digit sample width form that the
            // delay check builds; here it is 48000 and 16.
            Open(helper, "04800016", "rta.dll", out CaptureItem capture, out FilterLibraryItem library, out FilterItem filter, out List<ParameterItem> parameters);
            Wire(helper, capture, filter, 0);
            // Bands "2" and average "1", as the settings hold them.
            Assert.Equal(0, parameters[0].SetValues(Convert.ToInt32("2")));
            Assert.Equal(0, parameters[1].SetValues(Convert.ToInt32("1")));
            // levels stays null until the third parameter reports p.rta1. The handler runs off the
            // test thread, so it writes levels before it sets the event.
            object[] levels = null;
            ManualResetEvent arrived = new ManualResetEvent(false);
            parameters[2].ParameterValueChangedEvent += (id, values) =>
            {
                if (id == "p.rta1") { levels = values; arrived.Set(); }
            };

            Assert.Equal(0, helper.Start());
            Assert.Equal(FrameworkStates.PLAYING, helper.FrameworkState);
            // The wait lasts at most 10 s for the first level set. A later set may replace levels
            // before Stop, but it has the same length.
            Assert.True(arrived.WaitOne(10000));
            Assert.Equal(0, helper.Stop());
            Assert.Equal(0, helper.GetWireCount(out int wires));
            for (int i = 0; i < wires; i++)
            {
                Assert.Equal(0, helper.GetWire(i, out WireItem wire));
                Assert.Equal(0, helper.DestroyWire(wire.Id));
            }
            Close(helper, capture, library, filter);

            // One level per band: 31 for band setting 2, each within -120 to 0.
            Assert.Equal(31, levels.Length);
            foreach (object level in levels)
                Assert.InRange((double)level, -120.0, 0.0);
        }

        [Fact]
        public void SourceScanListsEachSelectableDeviceOfEachEngineAndFormat()
        {
            DravoNixHelper helper = new DravoNixHelper(FrameworkPath);
            List<string> sources = new List<string>();
            // Each row holds a driver library name followed by the format ids to try with it. The
            // first row gives only the six-digit rate form; the second gives the rate plus sample
            // width.
            string[][] engines = { new[] { "aw.driver.asio", "048000" }, new[] { "aw.driver.wasapi", "04800016", "04800024" } };
            foreach (string[] engine in engines)
            {
                Assert.Equal(0, helper.SelectEngine(Driver(engine[0] + ".dll")));
                Assert.Equal(0, helper.GetDriverList(out DriverItem[] drivers));
                foreach (DriverItem driver in drivers)
                {
                    Assert.Equal(0, helper.OpenDriver(driver.Id));
                    List<string> formats = new List<string>();
                    Assert.Equal(0, helper.GetSampleFormatCount(out int formatCount));
                    for (int i = 0; i < formatCount; i++)
                    {
                        Assert.Equal(0, helper.GetSampleFormat(i, out SampleFormatItem format));
                        formats.Add(format.Id);
                    }
                    for (int f = 1; f < engine.Length; f++)
                    {
                        // Each format is first checked against the opened driver's list and only
                        // then selected.
                        Assert.Contains(engine[f], formats);
                        Assert.Equal(0, helper.SelectSampleFormat(engine[f]));
                        Assert.Equal(0, helper.GetInputDeviceCount(out int deviceCount));
                        for (int i = 0; i < deviceCount; i++)
                        {
                            Assert.Equal(0, helper.GetInputDevice(i, out CaptureItem device));
                            // Each device is selected and released before the next one, so only
                            // one capture device is held at a time.
                            Assert.Equal(0, helper.SelectInputDevice(device.Id));
                            // A source id is library:driver:device:format, the same form as the
                            // expected list below.
                            sources.Add(engine[0] + ":" + driver.Id + ":" + device.Id + ":" + engine[f]);
                            Assert.Equal(0, helper.ReleaseInputDevice(device.Id));
                        }
                    }
                    Assert.Equal(0, helper.CloseDriver());
                }
                // CloseDriver for each driver and ReleaseEngine for each library return the helper
                // to where the next library can be selected.
                Assert.Equal(0, helper.ReleaseEngine());
            }

            Assert.Equal(new[] { "aw.driver.asio:standin:in1:048000", "aw.driver.wasapi:standin:in1:04800016", "aw.driver.wasapi:standin:in1:04800024" }, sources);
        }

        [Fact]
        public void DelayAndPolarityCheckMeasuresTheSecondChannelAgainstTheFirst()
        {
            DravoNixHelper helper = new DravoNixHelper(FrameworkPath);
            // 48000 Hz and 24 bit, as the device reports them.
            Open(helper, 48000.ToString("D6") + ((byte)24).ToString("D2"), "pde.dll", out CaptureItem capture, out FilterLibraryItem library, out FilterItem filter, out List<ParameterItem> parameters);
            Assert.Equal(0, filter.GetInputChannelCount(out int inputs));
            // The delay filter needs two inputs, so channels are added until it has at least two,
            // before channels 0 and 1 are wired.
            while (inputs < 2)
            {
                Assert.Equal(0, filter.AddInputChannel());
                Assert.Equal(0, filter.GetInputChannelCount(out inputs));
            }
            Wire(helper, capture, filter, 0);
            Wire(helper, capture, filter, 1);
            Dictionary<string, object> results = new Dictionary<string, object>();
            ManualResetEvent arrived = new ManualResetEvent(false);
            for (int i = 1; i <= 3; i++)
            {
                // Parameters 1 to 3 each report one result. The lock guards the shared dictionary
                // across callbacks, and the event fires once three distinct ids have arrived, so a
                // repeated id is never counted twice.
                parameters[i].ParameterValueChangedEvent += (id, values) =>
                {
                    lock (results) { results[id] = values[0]; if (results.Count == 3) arrived.Set(); }
                };
            }

            Assert.Equal(0, helper.Start());
            // Setting parameter 0 to true after Start triggers the measurement.
            parameters[0].SetValues(true);
            Assert.True(arrived.WaitOne(10000));
            Assert.Equal(0, helper.Stop());
            Close(helper, capture, library, filter);

            // Expected readings: a delay of 24.0, and counterphase on the second channel only,
            // measured against the first.
            Assert.Equal(24.0, (double)results["p.delay"]);
            Assert.False((bool)results["p.counterphase1"]);
            Assert.True((bool)results["p.counterphase2"]);
        }

        [Fact]
        public void CallsOutOfStateAreRefusedAndLeaveTheStateAsItWas()
        {
            DravoNixHelper helper = new DravoNixHelper(FrameworkPath);
            // Before any engine is selected, the state is BLANK. OpenDriver and ReleaseEngine
            // answer 1, Start answers -1, and an unknown library answers -1; none of these changes
            // the state.
            Assert.Equal(1, helper.OpenDriver("standin"));
            Assert.Equal(-1, helper.Start());
            Assert.Equal(1, helper.ReleaseEngine());
            Assert.Equal(-1, helper.SelectEngine(Path.Combine(FrameworkPath, "drivers", "unknown.dll")));
            Assert.Equal(FrameworkStates.BLANK, helper.FrameworkState);

            Assert.Equal(0, helper.SelectEngine(Driver("aw.driver.asio.dll")));
            // Selecting the same library again answers 1, and an unknown driver id answers -1.
            // Asking for devices with no driver open answers 1 and sets count to -1. The state
            // stays ENGINE_SELECTED, and ReleaseEngine then succeeds.
            Assert.Equal(1, helper.SelectEngine(Driver("aw.driver.asio.dll")));
            Assert.Equal(-1, helper.OpenDriver("unknown"));
            Assert.Equal(1, helper.GetInputDeviceCount(out int count));
            Assert.Equal(-1, count);
            Assert.Equal(FrameworkStates.ENGINE_SELECTED, helper.FrameworkState);
            Assert.Equal(0, helper.ReleaseEngine());
        }
    }
}
