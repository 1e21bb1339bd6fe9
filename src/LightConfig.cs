/*
 * Holds the settings a light device is activated with: a serial connection description and a
 * simulation switch. The constructor and GetDefaultConfig fill in the same defaults: port 1, 19200
 * baud, 8 data bits, no parity, one stop bit and a 500 ms read timeout.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO.Ports;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLight
{
    public class LightConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }


        /// <summary>
        /// When true, activation opens no port. LightDevice ORs this flag with the simulation flag
        /// given to its constructor.
        /// </summary>
        [DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; } = false;

        public LightConfig()
        {
            ConnConfig = new SerialConnConfig
            {                
                PortNum = 1,
                BaudRate = 19200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,                
                ReadTimeout = 500
            };
        }

        public static LightConfig GetDefaultConfig()
        {
            LightConfig c = new LightConfig();
            c.IsSimul = false;
            c.ConnConfig = new SerialConnConfig
            {                
                PortNum = 1,
                BaudRate = 19200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,                
                ReadTimeout = 500
            };
            return c;
        }
    }
}
