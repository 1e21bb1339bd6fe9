using System.Threading.Tasks;
using Aurora.Api.Devices;
using Xunit;

namespace AuroraLight.Tests
{
    public class LightDeviceTests
    {
        static LightConfig ConfigOn(int port)
        {
            var config = LightConfig.GetDefaultConfig();
            ((SerialConnConfig)config.ConnConfig).PortNum = port;
            return config;
        }

        [Fact]
        public void EriLightSetsChecksAndSwitchesOffThroughItsPort()
        {
            using var pty = new Pty(1);
            var light = new LightDevice("L1", eLight.ERI);
            Assert.Equal(LightDevice.ERR_OK, light.Activate(ConfigOn(1)));
            pty.ExpectNothing();

            Assert.Equal(0, light.SetLightValue(1, 128));
            pty.Expect("setbrightness 1 128\rseton 1 1\r");

            var check = Task.Run(() => light.CheckLightOnAndValue(128));
            for (int ch = 0; ch < 4; ch++)
            {
                pty.Reply($"geton {ch}\r", $"geton 0 {ch} 1\r\n");
                pty.Reply($"getbrightness {ch}\r", $"getbrightness 0 {ch} 128\r\n");
            }
            Assert.True(check.Result);

            check = Task.Run(() => light.CheckLightOnAndValue(128));
            pty.Reply("geton 0\r", "geton 0 0 1\r\n");
            pty.Reply("getbrightness 0\r", "getbrightness 0 0 64\r\n");
            Assert.False(check.Result);

            Assert.Equal(LightDevice.ERR_OK, light.Deactivate());
            for (int ch = 0; ch < 4; ch++) pty.Expect($"setbrightness {ch} 0\rseton {ch} 1\r");
            Assert.False(light.IsActivated);
        }
    }
}
