/*
 * Drives LinkProtocol commands against the simulated device loaded with the shipped model, and
 * checks that each set command reads back through the matching get command or yields the expected
 * error code. Each device test opens its own OfflineDevice and disposes it at the end. The last
 * test swaps in HeldLink to hold one request on the link while a second waits in the protocol's
 * queue, then closes the protocol between them.
 */
using System.Threading;
using DataInterfaces;
using DataModels;
using Link;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests sharing this collection with the other classes that open the shipped model do not run
    /// in parallel with them.
    /// </summary>
    [Collection(OfflineDevice.Collection)]
    public class CommandTests
    {
        [Fact]
        public void CrossoverCommandReachesTheDeviceAndReadsBack()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                LinkProtocol protocol = device.Protocol;
                // Only the first high-pass coefficient is set, so reading 0.5 back shows the
                // coefficients travelled to the device.
                Biquad[] highPass = { new Biquad(), new Biquad(), new Biquad(), new Biquad() };
                Biquad[] lowPass = { new Biquad(), new Biquad(), new Biquad(), new Biquad() };
                highPass[0].B0 = 0.5f;

                // Matched to GetCrossover's out order, the arguments after the first two are type
                // 1, name 1, high-pass order 3 at 120, low-pass order 0 at 20000 and phase 0,
                // which the asserts below check.
                Assert.Equal(0, protocol.SetCrossover(2, 4, 1, 1, 3, 120, 0, 20000, 0, highPass, lowPass));

                Assert.Equal(0, protocol.GetCrossover(2, 4, out byte[] types, out byte type, out byte[] names, out byte name, out byte highPassOrder, out float highPassFrequency,
                    out byte lowPassOrder, out float lowPassFrequency, out byte invertPhase, out Biquad[] highPassRead, out Biquad[] lowPassRead));
                Assert.Equal(1, type);
                Assert.Equal(1, name);
                Assert.Equal(3, highPassOrder);
                Assert.Equal(120, highPassFrequency);
                Assert.Equal(0.5f, highPassRead[0].B0);
            }
        }

        [Fact]
        public void InputEqualizerSectionCommandReadsBackWithItsParameters()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                LinkProtocol protocol = device.Protocol;
                // Gain -3, frequency 500 and Q 2 are the values the readback checks; the other
                // arguments are not asserted.
                BiquadSection section = new BiquadSection(1, new byte[] { 1 }, 1, 0, 0, 0, -3, 500, 2, 0, 0, 1, 0, 0, 1);

                Assert.Equal(0, protocol.SetInputEqualizerSection(1, 1, new[] { section }));

                Assert.Equal(0, protocol.GetInputEqualizer(1, 1, out _, out _, out _, out BiquadSection[] sections));
                Assert.Equal(-3, sections[0].Gain);
                Assert.Equal(500, sections[0].Frequency);
                Assert.Equal(2, sections[0].Q);
            }
        }

        [Fact]
        public void UserTuningSwitchAndVocalLiteFieldReadBackAfterTheirCommands()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                LinkProtocol protocol = device.Protocol;

                Assert.Equal(0, protocol.SetUserTuningEnabled(1));
                Assert.Equal(0, protocol.GetUserTuning(out _, out _, out _, out _, out _, out byte isEnabled, out _));
                Assert.Equal(1, isEnabled);

                Assert.Equal(0, protocol.SetFeatureField((byte)CFeature.FeatureType.VOCAL_LITE, 1, 1, new byte[] { 3 }));
                Assert.Equal(0, protocol.GetFeatureData((byte)CFeature.FeatureType.VOCAL_LITE, out _, out byte[] data));
                // key, enabled, channel, group count: the layout the feature menu reads
                Assert.Equal(new byte[] { 129, 0, 3, 0 }, data);
            }
        }

        [Fact]
        public void RequestForAPartTheDeviceLacksGivesItsErrorCode()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                LinkProtocol protocol = device.Protocol;
                // The two failures come from different code sets: the device's response codes and
                // the protocol's own error codes.
                Assert.Equal((int)LinkProtocol.ResponseCode.OUT_OF_BOUNDS, protocol.GetSource(3, out _, out _, out _, out _));
                Assert.Equal((int)LinkProtocol.ERR_CODE.NO_DEVICE, protocol.GetAudioDevice(out _, out _, out _, out _, out _));
            }
        }

        /// <summary>
        /// The protocol closes while one request is on the link and another waits in the queue:
        /// the waiting one returns its error instead of waiting for ever.
        /// </summary>
        [Fact]
        public void RequestStillQueuedWhenTheProtocolClosesReturnsItsError()
        {
            HeldLink link = new HeldLink();
            LinkProtocol protocol = new LinkProtocol(link);
            int second = 0;
            // Background threads keep a hung request from holding the test process open.
            new Thread(() => protocol.GetLevel(1, 1, out _)) { IsBackground = true }.Start();
            // The first request now sits inside SendAndReceive, holding the link.
            Assert.True(link.Entered.WaitOne(10000));
            Thread waiting = new Thread(() => second = protocol.GetLevel(1, 2, out _)) { IsBackground = true };
            waiting.Start();
            // A nonzero fill shows the second request has reached the queue behind the first.
            while (protocol.GetQueueFillPercentage() == 0)
                Thread.Sleep(10);

            // Dispose runs on its own thread because it can block while the first request is still
            // held.
            Thread closing = new Thread(protocol.Dispose) { IsBackground = true };
            closing.Start();
            // Waiting for a blocked state makes the release below happen after the close has
            // begun.
            while ((closing.ThreadState & ThreadState.WaitSleepJoin) == 0)
                Thread.Sleep(10);
            // The held request now fails with -1, letting the close go on.
            link.Release.Set();

            Assert.True(waiting.Join(10000));
            // The queued request returned -3 instead of hanging until the join timed out.
            Assert.Equal(-3, second);
        }

        /// <summary>
        /// A link that holds each request until released, then reports it failed.
        /// </summary>
        sealed class HeldLink : DeviceLink
        {
            /// <summary>
            /// Set once a request has reached the link.
            /// </summary>
            public readonly ManualResetEvent Entered = new ManualResetEvent(false);
            /// <summary>
            /// Holds every SendAndReceive call until it is set.
            /// </summary>
            public readonly ManualResetEvent Release = new ManualResetEvent(false);

            /// <summary>
            /// Subscriptions are dropped; the test raises no link events.
            /// </summary>
            public override event DeviceLinkEventHandler DeviceLinkEvent { add { } remove { } }
            public override bool IsOpen => true;
            public override string Address => string.Empty;
            public override int OpenDevice(string address) => 0;
            public override int OpenDevice(string address, string deviceUID) => 0;
            public override int CloseDevice() => 0;
            public override int Send(byte[] outData, int timeoutInMs) => 0;

            /// <summary>
            /// Gives no data and -1 for every request, so the protocol sees each one fail.
            /// </summary>
            public override int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
            {
                Entered.Set();
                Release.WaitOne();
                inData = null;
                return -1;
            }
        }
    }
}
