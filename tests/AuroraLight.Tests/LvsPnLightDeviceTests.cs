/*
 * Checks the serial frames an LvsPn light device sends and how it turns controller replies into
 * results. A Pty pair stands in for the controller: each device call that waits for a reply runs
 * on a task while the test reads the expected frame at the peer end, writes back ACK or NAK, then
 * takes the task's result. Other cases cover calls refused without sending anything, and a
 * simulated device that needs no port.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AuroraLight.LvsPn;
using Xunit;

namespace AuroraLight.Tests
{
    public class LvsPnLightDeviceTests
    {
        /// <summary>
        /// Single control characters the controller answers with: ACK makes a call return true, NAK
        /// makes it return false.
        /// </summary>
        const string ACK = "\u0006", NAK = "\u0015";

        /// <summary>
        /// Shows whether the device's port is open.
        /// </summary>
        class Probe : LvsPnLightDevice
        {
            public Probe(string deviceId) : base(deviceId) { }
            public bool PortOpen => IsPortOpen();
            public void ClosePort() => Close();
        }

        [Fact]
        public void SetsChannelsAllAndOffThenClosesThePort()
        {
            using var pty = new Pty(11);
            var light = new Probe("P1");
            Assert.Equal(LvsPnLightDevice.ERR_OK, light.Activate(pty.Configure(LvsPnLightDevice.Config.GetDefaultConfig())));
            pty.ExpectNothing();

            var set = Task.Run(() => light.SetLightValue(2, 100));
            pty.Reply("L2255\r\n", ACK);
            Assert.True(set.Result);

            // Percentages are scaled to the 255 maximum and zero-padded to three digits, so 50
            // gives 128 and 20 gives 51.
            set = Task.Run(() => light.SetLightValue(new List<int> { 0, 50, 100, 20 }));
            pty.Reply("A000,128,255,051\r\n", ACK);
            Assert.True(set.Result);

            set = Task.Run(() => light.OffLight(3));
            pty.Reply("E3\r\n", ACK);
            Assert.True(set.Result);
            Assert.Equal(255, light.GetMaxValue());

            Assert.True(light.PortOpen);
            light.Deactivate();
            Assert.False(light.PortOpen);
        }

        [Fact]
        public void RefusesNakBadArgumentsUseBeforeActivateAndAClosedPort()
        {
            using var pty = new Pty(13);
            var light = new Probe("P1");
            // Before Activate every call returns false.
            Assert.False(light.SetLightValue(2, 100));
            Assert.False(light.SetLightValue(new List<int> { 0, 0, 0, 0 }));
            Assert.False(light.OffLight(1));

            light.Activate(pty.Configure(LvsPnLightDevice.Config.GetDefaultConfig()));
            var set = Task.Run(() => light.SetLightValue(2, 100));
            pty.Reply("L2255\r\n", NAK);
            Assert.False(set.Result);

            // A three-value list and channel 0 are both refused, and ExpectNothing confirms
            // neither reached the port.
            Assert.False(light.SetLightValue(new List<int> { 0, 50, 100 }));
            Assert.False(light.OffLight(0));
            pty.ExpectNothing();

            light.ClosePort();
            Assert.False(light.SetLightValue(2, 100));
            Assert.False(light.SetLightValue(new List<int> { 0, 50, 100, 20 }));
            Assert.False(light.OffLight(3));
        }

        [Fact]
        public void SimulatedDeviceNeedsNoPort()
        {
            var light = new LvsPnLightDevice("P2", true);
            // With simulation on, calls succeed even before Activate and no Pty is created.
            Assert.True(light.SetLightValue(2, 100));
            Assert.Equal(LvsPnLightDevice.ERR_OK, light.Activate(LvsPnLightDevice.Config.GetDefaultConfig()));
            Assert.True(light.SetLightValue(new List<int> { 0, 50, 100, 20 }));
            Assert.True(light.OffLight(3));
        }
    }
}
