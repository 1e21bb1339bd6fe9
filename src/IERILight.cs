/*
 * Extends ILight with a per-channel on/off array and queries that return a status code and deliver
 * a channel's on state or brightness through an out parameter.
 */
using Aurora.Api.Devices;

namespace AuroraLight
{
    interface IERILight : ILight
    {
        bool[] IsOn { get; set; }

        int GetLightOn(int channel, out bool isOn);
        int GetLightValue(int channel, out int value);
    }
}
