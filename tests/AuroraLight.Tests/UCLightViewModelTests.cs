/*
 * Drives a light panel view model over a Pty pair and checks which ERI text commands each property
 * change and command sends to a LightDevice registered with the environment's device manager. A
 * panel whose device name isn't registered reports 8 channels and a maximum of 100, and its
 * commands send nothing.
 */
using Aurora;
using AuroraLight.View;
using Xunit;

namespace AuroraLight.Tests
{
    public class UCLightViewModelTests
    {
        /// <summary>
        /// Lighting a channel sends its brightness first and then a switch-on, each ending in a
        /// carriage return.
        /// </summary>
        static string On(int ch, int value) => $"setbrightness {ch} {value}\rseton {ch} 1\r";

        [Fact]
        public void PanelDrivesTheEriLightOfTheDeviceManager()
        {
            using var pty = new Pty(9);
            var env = new AuroraEnvironment();
            var light = new LightDevice("L1", eLight.ERI);
            light.Activate(pty.Configure(LightConfig.GetDefaultConfig()));
            env.DeviceManager.Add(light);

            var panel = new UCLightViewModel(env, "L1", 30);
            Assert.Equal(4, panel.nChannel);
            Assert.Equal(255, panel.nSliderMax);
            // Building the panel sends the start brightness to channel 0, then to all four
            // channels.
            pty.Expect(On(0, 30) + On(0, 30) + On(1, 30) + On(2, 30) + On(3, 30));

            panel.nSliderValue = 60;
            pty.Expect(On(0, 60));
            // Repeating the current value sends nothing.
            panel.nSliderValue = 60;
            pty.ExpectNothing();

            panel.cbChannel = 2;
            panel.CMD_LightOnOff.Execute(null);
            pty.Expect("seton 2 0\r");
            Assert.Equal("ON", panel.strButtonOnOff);
            panel.CMD_LightOnOff.Execute(null);
            pty.Expect(On(2, 60));
            Assert.Equal("OFF", panel.strButtonOnOff);

            panel.CMD_ALLLightOff.Execute(null);
            pty.Expect("seton 0 0\rseton 1 0\rseton 2 0\rseton 3 0\r");
            panel.CMD_ALLLightOn.Execute(null);
            pty.Expect(On(0, 60) + On(1, 60) + On(2, 60) + On(3, 60));
        }

        [Fact]
        public void PanelOfAnUnknownDeviceSendsNothing()
        {
            var panel = new UCLightViewModel(new AuroraEnvironment(), "none", 30);
            Assert.Equal(8, panel.nChannel);
            Assert.Equal(100, panel.nSliderMax);
            panel.nSliderValue = 60;
            panel.CMD_LightOnOff.Execute(null);
            panel.CMD_ALLLightOn.Execute(null);
            panel.CMD_ALLLightOff.Execute(null);
        }
    }
}
