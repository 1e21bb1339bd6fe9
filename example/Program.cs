// The host's part, which the host program would play: creates a light device, activates it on a
// port, runs the commands given and deactivates it.
using System;
using System.Collections.Generic;
using System.Linq;
using Aurora;
using Aurora.Api.Devices;
using AuroraLight;
using AuroraLight.ALT;
using AuroraLight.LvsPn;
using AuroraLight.View;

namespace Example
{
    /// <summary>
    /// Holds one device, in _light or in _lvsPn according to the first argument, and maps each
    /// command word onto a call on that device or on the panel view model.
    /// </summary>
    class Program
    {
        const string DeviceId = "L1";

        /// <summary>
        /// Only one of these is non-null after Main. Run prefers _lvsPn for set and all, but check
        /// needs _light while off and max need _lvsPn. On the other kind of device those commands
        /// throw and are printed as skipped.
        /// </summary>
        static LightDevice _light;
        static LvsPnLightDevice _lvsPn;
        /// <summary>
        /// Null until a panel command builds it, so slider, channel, toggle, allon and alloff given
        /// before that throw and are skipped.
        /// </summary>
        static UCLightViewModel _panel;
        static readonly AuroraEnvironment Env = new AuroraEnvironment();

        static int Main(string[] args)
        {
            // Without a device name and a numeric port it exits with 2 before creating anything.
            if (args.Length < 2 || !int.TryParse(args[1], out int portNum))
            {
                Console.Error.WriteLine("usage: Example <eLight name|LvsPnDevice> <portNum> [--simul] <command>...");
                return 2;
            }
            // The flag may stand anywhere after the port; it is dropped from the command words
            // below.
            bool simul = args.Contains("--simul");
            IDeviceConfig config;
            Device device;
            if (args[0] == "LvsPnDevice")
            {
                device = _lvsPn = new LvsPnLightDevice(DeviceId, simul);
                config = LvsPnLightDevice.Config.GetDefaultConfig();
            }
            else
            {
                // Any other name must be an eLight member, or Enum.Parse throws. The config class
                // follows the type, as an LvsPn LightDevice throws ArgumentException on a plain
                // LightConfig.
                var type = Enum.Parse<eLight>(args[0]);
                device = _light = new LightDevice(DeviceId, type, simul);
                config = type == eLight.LvsPn ? LvsPnLightConfig.GetDefaultConfig()
                    : type == eLight.ALT_4CH || type == eLight.ALT_8CH ? ALTLightConfig.GetDefaultConfig()
                    : LightConfig.GetDefaultConfig();
            }
            ((SerialConnConfig)config.ConnConfig).PortNum = portNum;
            // Registered under DeviceId in Env, the same pair the panel command hands to
            // UCLightViewModel.
            Env.DeviceManager.Add(device);
            // Commands still run when activation returns a non-zero code.
            Console.WriteLine($"activate: {device.Activate(config)}");

            var words = args.Skip(2).Where(a => a != "--simul").ToList();
            for (int i = 0; i < words.Count;)
            {
                string command = words[i++];
                // Sets each command's arity. For example, set 1 128 all 10,20,30,40 max splits
                // into set [[1],[128]], all [[10,20,30,40]] and max [].
                int count = command == "set" ? 2 : new[] { "all", "check", "off", "panel", "slider", "channel" }.Contains(command) ? 1 : 0;
                // Near the end of the words Take may yield fewer values than count, and the
                // missing index then throws inside Run.
                var values = words.Skip(i).Take(count).ToList();
                i += count;
                string said = string.Join(" ", values.Prepend(command));
                try
                {
                    // A word that is not a number throws FormatException here, caught like any
                    // failure of Run.
                    Console.WriteLine($"{said}: {Run(command, values.Select(v => v.Split(',').Select(int.Parse).ToList()).ToList())}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{said}: skipped ({e.Message})");
                }
            }
            Console.WriteLine($"deactivate: {device.Deactivate()}");
            return 0;
        }

        /// <param name="values">each argument of the command, as its comma-separated numbers</param>
        static object Run(string command, List<List<int>> values)
        {
            switch (command)
            {
                case "set":
                    return _lvsPn != null ? _lvsPn.SetLightValue(values[0][0], values[1][0]) : _light.SetLightValue(values[0][0], values[1][0]);
                case "all":
                    return _lvsPn != null ? _lvsPn.SetLightValue(values[0]) : _light.SetLightValue(values[0]);
                case "check":
                    return _light.CheckLightOnAndValue(values[0][0]);
                case "off":
                    return _lvsPn.OffLight(values[0][0]);
                case "max":
                    return _lvsPn.GetMaxValue();
                case "panel":
                    _panel = new UCLightViewModel(Env, DeviceId, values[0][0]);
                    return $"{_panel.nChannel} channels, slider up to {_panel.nSliderMax}";
                case "slider":
                    return _panel.nSliderValue = values[0][0];
                case "channel":
                    return _panel.cbChannel = values[0][0];
                case "toggle":
                    _panel.CMD_LightOnOff.Execute(null);
                    return "button " + _panel.strButtonOnOff;
                case "allon":
                    _panel.CMD_ALLLightOn.Execute(null);
                    return "button " + _panel.strButtonOnOff;
                case "alloff":
                    _panel.CMD_ALLLightOff.Execute(null);
                    return "button " + _panel.strButtonOnOff;
                default:
                    throw new ArgumentException("unknown command");
            }
        }
    }
}
