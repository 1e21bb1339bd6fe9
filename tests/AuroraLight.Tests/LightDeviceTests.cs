/*
 * Drives LightDevice for each eLight type through a Pty, checking the exact bytes each call writes
 * and the code it returns for given answers. Calls that wait for a reply run on Task.Run, so the
 * test thread can feed the answer with pty.Reply before reading Result. Calls that expect no reply
 * are made directly, and their output is checked afterwards with Expect, or with ExpectNothing
 * where nothing may be sent. Each test opens its own Pty, and its config passes through
 * pty.Configure before Activate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuroraLight.ALT;
using AuroraLight.LvsPn;
using Xunit;

namespace AuroraLight.Tests
{
    public class LightDeviceTests
    {
        /// <summary>
        /// One-character answers holding the bytes 0x06 and 0x15, which the simulator sends as ACK
        /// and NAK.
        /// </summary>
        const string ACK = "\u0006", NAK = "\u0015";
        /// <summary>
        /// The ALT_4CH all-off frame: EF EF 00, four zero values, their XOR checksum 0, then EE EE.
        /// </summary>
        const string ALT4_OFF = "\u00EF\u00EF\0\0\0\0\0\0\u00EE\u00EE";

        [Fact]
        public void EriLightSetsChecksAndSwitchesOffThroughItsPort()
        {
            using var pty = new Pty(1);
            var light = new LightDevice("L1", eLight.ERI);
            // ERI activation writes nothing.
            Assert.Equal(LightDevice.ERR_OK, light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            pty.ExpectNothing();

            // Brightness goes out before the switch-on, each command ending in CR.
            Assert.Equal(0, light.SetLightValue(1, 128));
            pty.Expect("setbrightness 1 128\rseton 1 1\r");

            // Each of the four channels is asked geton, then getbrightness; all on at 128 gives
            // true.
            var check = Task.Run(() => light.CheckLightOnAndValue(128));
            for (int ch = 0; ch < 4; ch++)
            {
                pty.Reply($"geton {ch}\r", $"geton 0 {ch} 1\r\n");
                pty.Reply($"getbrightness {ch}\r", $"getbrightness 0 {ch} 128\r\n");
            }
            Assert.True(check.Result);

            // Channel 0 answers brightness 64 against the expected 128, and the result is false
            // with no other channel answered.
            check = Task.Run(() => light.CheckLightOnAndValue(128));
            pty.Reply("geton 0\r", "geton 0 0 1\r\n");
            pty.Reply("getbrightness 0\r", "getbrightness 0 0 64\r\n");
            Assert.False(check.Result);

            Assert.Equal(LightDevice.ERR_OK, light.Deactivate());
            // Deactivation sends brightness 0, then seton 1, to channels 0 to 3 in order.
            for (int ch = 0; ch < 4; ch++) pty.Expect($"setbrightness {ch} 0\rseton {ch} 1\r");
            Assert.False(light.IsActivated);
        }

        [Fact]
        public void Alt4ChannelLightSwitchesOffThenSetsAllOrOneChannel()
        {
            using var pty = new Pty(2);
            var light = new LightDevice("A4", eLight.ALT_4CH);
            // Activation sends ALT4_OFF and succeeds on the answer ??.
            var activate = Task.Run(() => light.Activate(pty.Configure(ALTLightConfig.GetDefaultConfig())));
            pty.Reply(ALT4_OFF, "??");
            Assert.Equal(LightDevice.ERR_OK, activate.Result);

            var set = Task.Run(() => light.SetLightValue(new List<int> { 10, 20 }));
            // 10 and 20 fill the first two of four slots and the rest are zero, so the checksum is
            // 10 XOR 20 = 30 (1E).
            pty.Reply("\u00EF\u00EF\0\u000A\u0014\0\0\u001E\u00EE\u00EE", "??");
            Assert.Equal(0, set.Result);

            set = Task.Run(() => light.SetLightValue(new List<int> { 10, 20 }));
            pty.Reply("\u00EF\u00EF\0\u000A\u0014\0\0\u001E\u00EE\u00EE", "NG");
            // An NG answer to the same frame gives -9000.
            Assert.Equal(-9000, set.Result);

            // A failed answer does not block the next command.
            Assert.Equal(0, light.SetLightValue(2, 7));
            // Single channels use the text form L, channel, three-digit value, CR LF, and wait for
            // no answer.
            pty.Expect("L2007\r\n");

            // Five values for a four-channel light give -12000, and nothing is written.
            Assert.Equal(-12000, light.SetLightValue(new List<int> { 1, 2, 3, 4, 5 }));
            pty.ExpectNothing();
        }

        [Fact]
        public void Alt4ChannelLightFailsToActivateOnAnotherAnswer()
        {
            using var pty = new Pty(12);
            var light = new LightDevice("A4", eLight.ALT_4CH);
            // A plain LightConfig is accepted here, unlike for LvsPn.
            var activate = Task.Run(() => light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            pty.Reply(ALT4_OFF, "NG");
            // An NG answer makes Activate return ERR_DEV_UNKNOWN.
            Assert.Equal(LightDevice.ERR_DEV_UNKNOWN, activate.Result);
            Assert.False(light.IsActivated);
        }

        [Fact]
        public void Alt8ChannelLightSendsChecksummedFramesAndChannels()
        {
            using var pty = new Pty(3);
            var light = new LightDevice("A8", eLight.ALT_8CH);
            var activate = Task.Run(() => light.Activate(pty.Configure(ALTLightConfig.GetDefaultConfig())));
            // The eight-channel checksum XORs the first seven values with the eighth plus one and
            // keeps the low byte, so all zeros give 0 XOR 1 = 1. The reply x still counts as
            // success.
            pty.Reply("\u00EF\u00EF\0\0\0\0\0\0\0\0\0\u0001\u00EE\u00EE", "x");
            Assert.Equal(LightDevice.ERR_OK, activate.Result);

            var set = Task.Run(() => light.SetLightValue(new List<int> { 0, 0, 0, 0, 0, 0, 0, 10 }));
            // Eighth value 10: 0 XOR 11 = 0B.
            pty.Reply("\u00EF\u00EF\0\0\0\0\0\0\0\0\u000A\u000B\u00EE\u00EE", "x");
            Assert.Equal(0, set.Result);

            set = Task.Run(() => light.SetLightValue(new List<int> { 0, 0, 0, 0, 0, 0, 0, 255 }));
            // Eighth value 255: 256 keeps low byte 0, so the checksum is 00.
            pty.Reply("\u00EF\u00EF\0\0\0\0\0\0\0\0\u00FF\0\u00EE\u00EE", "x");
            Assert.Equal(0, set.Result);

            Assert.Equal(0, light.SetLightValue(5, 128));
            pty.Expect("L5128\r\n");
        }

        [Fact]
        public void LvsPnLightScalesPercentAndNeedsAck()
        {
            using var pty = new Pty(4);
            var light = new LightDevice("P1", eLight.LvsPn);
            var activate = Task.Run(() => light.Activate(pty.Configure(LvsPnLightConfig.GetDefaultConfig())));
            // Activation sends all four channels at zero and needs ACK.
            pty.Reply("A000,000,000,000\r\n", ACK);
            Assert.Equal(LightDevice.ERR_OK, activate.Result);

            var set = Task.Run(() => light.SetLightValue(1, 50));
            // The percent is scaled to 0..255: 50 gives 127.5, sent as 128.
            pty.Reply("L1128\r\n", ACK);
            Assert.Equal(LightDevice.ERR_OK, set.Result);

            set = Task.Run(() => light.SetLightValue(1, 50));
            pty.Reply("L1128\r\n", NAK);
            Assert.Equal(LightDevice.ERR_DEV_COMMUNICATION, set.Result);

            set = Task.Run(() => light.SetLightValue(new List<int> { 100, 0, 20, 50 }));
            // 100, 0, 20 and 50 percent become 255, 000, 051 and 128, each padded to three digits.
            pty.Reply("A255,000,051,128\r\n", ACK);
            Assert.Equal(LightDevice.ERR_OK, set.Result);

            // Channel 0 is refused with ERR_ARGUMENT before anything is sent, since LvsPn channels
            // start at 1.
            Assert.Equal(LightDevice.ERR_ARGUMENT, light.SetLightValue(0, 50));
            pty.ExpectNothing();

            light.Deactivate();
            // After Deactivate a set returns ERR_DEV_COMMUNICATION.
            Assert.Equal(LightDevice.ERR_DEV_COMMUNICATION, light.SetLightValue(1, 50));
        }

        [Fact]
        public void LvsPnLightRefusesAPlainConfig()
        {
            var light = new LightDevice("P1", eLight.LvsPn);
            Assert.Throws<ArgumentException>(() => light.Activate(LightConfig.GetDefaultConfig()));
        }

        [Fact]
        public void LcpLightSwitchesOffAndSetsAChannel()
        {
            using var pty = new Pty(5);
            var light = new LightDevice("C1", eLight.LCP);
            Assert.Equal(LightDevice.ERR_OK, light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            // Activation switches off channels 0 to 7 as STX, channel, f, ETX, with no answer
            // awaited.
            for (int ch = 0; ch < 8; ch++) pty.Expect($"\u0002{ch}f\u0003");

            Assert.Equal(0, light.SetLightValue(2, 37));
            // The value goes out unscaled as four digits after w: 37 becomes 0037.
            pty.Expect("\u00022w0037\u0003");
        }

        [Fact]
        public void IfLightSwitchesOffAndSetsAChannel()
        {
            using var pty = new Pty(6);
            var light = new LightDevice("I1", eLight.IF);
            Assert.Equal(LightDevice.ERR_OK, light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            // On the wire IF numbers channels 1 to 8.
            for (int ch = 0; ch < 8; ch++) pty.Expect($"\u0002{ch + 1}OFF\u0003");

            Assert.Equal(0, light.SetLightValue(0, 42));
            // Channel 0 goes out as 1, followed by the value 42 as 042.
            pty.Expect("\u00021042\u0003");
        }

        [Fact]
        public void EnLightWritesRegistersAndNeedsAck()
        {
            using var pty = new Pty(7);
            var light = new LightDevice("E1", eLight.EN);
            var activate = Task.Run(() => light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            // Activation writes 0 to register 0x34 (the character 4), the on/off bits, eight
            // times, and each write is answered ACK.
            for (int ch = 0; ch < 8; ch++) pty.Reply("\u0001\0\u00014\0\u0004", ACK);
            Assert.Equal(LightDevice.ERR_OK, activate.Result);

            var set = Task.Run(() => light.SetLightValue(3, 50));
            // A set first selects the channel by writing its bit to register 0x20 (space): channel
            // 3 is 0x08.
            pty.Reply("\u0001\0\u0001 \u0008\u0004", ACK);
            // It then writes the step to register 0x28, the character (; 50 percent is 0x80.
            pty.Reply("\u0001\0\u0001(\u0080\u0004", ACK);
            Assert.Equal(0, set.Result);

            set = Task.Run(() => light.SetLightValue(3, 50));
            pty.Reply("\u0001\0\u0001 \u0008\u0004", ACK);
            pty.Reply("\u0001\0\u0001(\u0080\u0004", NAK);
            // A NAK on the second write gives -15000.
            Assert.Equal(-15000, set.Result);
        }

        [Fact]
        public void PnLightSwitchesOffAndSetsAPercent()
        {
            using var pty = new Pty(8);
            var light = new LightDevice("N1", eLight.PN);
            Assert.Equal(LightDevice.ERR_OK, light.Activate(pty.Configure(LightConfig.GetDefaultConfig())));
            // PN activation sends E1 to E8, one line per channel.
            for (int ch = 1; ch <= 8; ch++) pty.Expect($"E{ch}\r\n");

            Assert.Equal(0, light.SetLightValue(0, 50));
            // Channel 0 goes out as 1, and 50 percent as 127 rather than LvsPn's 128.
            pty.Expect("L1127\r\n");

            // 101 percent gives -12000, and nothing is sent.
            Assert.Equal(-12000, light.SetLightValue(0, 101));
            pty.ExpectNothing();
        }

        [Fact]
        public void SimulatedLightNeedsNoPort()
        {
            // Built as simulated, the device succeeds at every call without a port.
            var light = new LightDevice("S1", eLight.ERI, true);
            Assert.Equal(LightDevice.ERR_OK, light.Activate(LightConfig.GetDefaultConfig()));
            Assert.Equal(LightDevice.ERR_OK, light.SetLightValue(1, 128));
            Assert.Equal(LightDevice.ERR_OK, light.SetLightValue(new List<int> { 1, 2, 3, 4 }));
            Assert.True(light.CheckLightOnAndValue(128));
            Assert.Equal(LightDevice.ERR_OK, light.Deactivate());

            var config = LightConfig.GetDefaultConfig();
            // Setting IsSimul on the config lets a device built without the flag activate with no
            // port.
            config.IsSimul = true;
            Assert.Equal(LightDevice.ERR_OK, new LightDevice("S2", eLight.ERI).Activate(config));
        }
    }
}
