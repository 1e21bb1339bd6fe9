/*
 * Supplies the ERI light's default serial settings: port 1, 19200 baud, no parity, one stop bit,
 * eight data bits and a read timeout of 500. Both the constructor and GetDefaultConfig set these,
 * and GetDefaultConfig also clears IsSimul, hiding the base static method with new.
 */
using System.IO.Ports;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;

namespace AuroraLight.ERI
{
    class ERILightConfig : LightConfig
    {
        public ERILightConfig() 
            : base()
        {
            ConnConfig = new SerialConnConfig { PortNum = 1, BaudRate = 19200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, ReadTimeout = 500 };
        }

        public new static ERILightConfig GetDefaultConfig()
        {
            ERILightConfig ret = new ERILightConfig();
            ret.IsSimul = false;
            ret.ConnConfig = new SerialConnConfig { PortNum = 1, BaudRate = 19200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, ReadTimeout = 500 };
            return ret;
        }
    }
}
