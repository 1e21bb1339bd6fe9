/*
 * Configures the four- or eight-channel light by adding a channel-type selection and default
 * serial settings to LightConfig. The constructor and GetDefaultConfig both set port 1, 19200
 * baud, no parity, one stop bit, eight data bits and a read timeout of 500, and GetDefaultConfig
 * also clears IsSimul.
 */
using System.IO.Ports;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;

namespace AuroraLight.ALT
{
    public class ALTLightConfig : LightConfig
    {
        /// <summary>
        /// The PropertyTools attribute presents this choice as a combo box.
        /// </summary>
        [SelectorStyle(SelectorStyle.ComboBox)]
        public eALTLightType LightType { get; set; }

        public ALTLightConfig()
            : base()
        {
            LightType = eALTLightType.Light_8CH;
            ConnConfig = new SerialConnConfig { PortNum = 1, BaudRate = 19200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, ReadTimeout = 500 };
        }

        /// <summary>
        /// The new modifier hides the base static method, so these defaults apply only when the
        /// method is called through this type.
        /// </summary>
        public new static ALTLightConfig GetDefaultConfig()
        {
            ALTLightConfig ret = new ALTLightConfig();
            ret.IsSimul = false;
            ret.ConnConfig = new SerialConnConfig { PortNum = 1, BaudRate = 19200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, ReadTimeout = 500 };
            return ret;
        }
    }
}
