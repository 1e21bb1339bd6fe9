/*
 * Supplies the serial settings for this light controller. The constructor fills ConnConfig with
 * port 1, 19200 baud, 8 data bits, no parity, one stop bit and a read timeout of 500.
 * GetDefaultConfig creates an instance, sets IsSimul to false and gives it a new ConnConfig with
 * the same values.
 */
using Aurora.Api.Devices;
using System.IO.Ports;

namespace AuroraLight.IF
{
    internal class IFLightConfig : LightConfig
    {
        public IFLightConfig()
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

        public static IFLightConfig GetDefaultConfig()
        {
            IFLightConfig config = new IFLightConfig();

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
