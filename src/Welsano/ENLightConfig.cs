/*
 * Supplies the serial settings for this light controller. The constructor sets ConnConfig to port
 * 1, 19200 baud, 8 data bits, no parity, one stop bit and a read timeout of 500. GetDefaultConfig
 * makes an instance, sets IsSimul to false and assigns a new ConnConfig with those same values.
 */
using Aurora.Api.Devices;
using System.IO.Ports;

namespace AuroraLight.Welsano
{
    internal class ENLightConfig : LightConfig
    {
        public ENLightConfig()
        {
            ConnConfig = new SerialConnConfig
            {
                PortNum = 1,
                BaudRate = 19200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                ReadTimeout = 500
            };
        }

        public static ENLightConfig GetDefaultConfig()
        {
            ENLightConfig config = new ENLightConfig();

            config.IsSimul = false;
            config.ConnConfig = new SerialConnConfig
            {
                PortNum = 1,
                BaudRate = 19200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                ReadTimeout = 500
            };

            return config;
        }
    }
}
