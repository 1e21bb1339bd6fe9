// Stand-in for the host program's API (namespace Aurora): the environment that holds the devices.
using System.Collections.Generic;
using Aurora.Api.Devices;

namespace Aurora
{
    public interface IAuroraEnvironment
    {
        DeviceManager DeviceManager { get; }
    }

    public class DeviceManager
    {
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();

        public void Add(Device device)
        {
            _devices[device.DeviceId] = device;
        }

        /// <returns>the device with this id, or null for an unknown id</returns>
        public Device this[string deviceId] => _devices.TryGetValue(deviceId, out var device) ? device : null;
    }

    public class AuroraEnvironment : IAuroraEnvironment
    {
        public DeviceManager DeviceManager { get; } = new DeviceManager();
    }
}
