/*
 * Settings for the LvsPn light: the inherited simulation flag and a serial connection of port 1,
 * 9600 baud, 8 data bits, no parity and one stop bit. Unlike the base LightConfig, no read timeout
 * is set here.
 */
using System.IO.Ports;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLight.LvsPn
{
    public class LvsPnLightConfig : LightConfig
    {
        public LvsPnLightConfig()
        {
            ConnConfig = new SerialConnConfig
            {                
                BaudRate = 9600,
                DataBits = 8,
                StopBits = System.IO.Ports.StopBits.One,
                Parity = System.IO.Ports.Parity.None,
                PortNum = 1
            };
        }

        /// <summary>
        /// When true, callers give 0..100 and LvsPnLight scales it to 0..255 before sending. When
        /// false, values go to the device unchanged.
        /// </summary>
        public bool UseNormalizedBrightness { get; set; } = true;

        public static LvsPnLightConfig GetDefaultConfig()
        {
            LvsPnLightConfig c = new LvsPnLightConfig();
            c.IsSimul = false;
            c.ConnConfig = new SerialConnConfig
            {                
                BaudRate = 9600,
                DataBits = 8,
                StopBits = System.IO.Ports.StopBits.One,
                Parity = System.IO.Ports.Parity.None,
                PortNum = 1
            };
            return c;
        }
    }
}
