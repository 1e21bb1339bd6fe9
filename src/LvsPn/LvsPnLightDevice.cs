/*
 * A standalone device class for the same four-channel LvsPn controller and ASCII protocol that
 * LvsPnLight speaks. It is built on SerialPortDevice with its own nested Config instead of
 * LightConfig. Activation stores the config and opens the port; the setters and OffLight then
 * format a request, write it and wait under LockThis for a single ACK byte. Each public operation
 * reports success in simulation and false before activation, so the stored config is in place
 * before any brightness scaling reads it. No record of the values sent is kept.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLight.LvsPn
{
    /// <summary>
    /// Class that supports LvsPn LED lighting
    /// 
    /// LvsPn LED lighting has 4 channels.
    ///
    /// Request/Response message protocol between PC and LED lighting board was defined.
    /// (9,600 baud rate, CR/LF end of line character)
    /// The LED lighting is connected to the serial port.
    /// </summary>
	public class LvsPnLightDevice : SerialPortDevice
    {
        /// <summary>
        /// Settings for this class alone: serial port 1 at 9600 baud, 8 data bits, no parity and
        /// one stop bit, plus the percentage brightness switch.
        /// </summary>
        public class Config : IDeviceConfig
        {
            public Config()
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

            public IConnConfig ConnConfig { get; set; }

            /// <summary>
            /// True means callers give 0..100, and the value is scaled to 0..255 before sending.
            /// </summary>
            public bool UseNormalizedBrightness { get; set; } = true;

            public static Config GetDefaultConfig()
            {
                return new Config();
            }
        }

        public const byte CMD_SINGLE_CHANNEL_OFF = 0x45;                     // 'E'
        public const byte CMD_SINGLE_CHANNEL_BRIGHTNESS = 0x4C;              // 'L'
        public const byte CMD_ALL_CHANNEL_BRIGHTNESS = 0x41;                 // 'A'
        public const byte CMD_VALUE_SEPARATOR = 0x2C;                        // ','

        public const byte BYTE_ACK = 0x06;                                   // '<ACK>'
        public const byte BYTE_NAK = 0x15;                                   // '<NAK>'
        public const byte BYTE_CR = 0x0D;                                    // '<CR>'
        public const byte BYTE_LF = 0x0A;                                    // '<LF>'
        public const byte BYTE_0 = 0x30;                                     // '0'

        /// <summary>
        /// Request lengths include the trailing CR LF: 4 for single-channel off, 7 for
        /// single-channel brightness and 18 for all channels. The reply is one byte.
        /// </summary>
        public const byte LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG = 4;
        public const byte LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG = 7;
        public const byte LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG = 18;
        public const byte LENGTH_RESPONSE_MSG = 1;

        public const int MAX_BRIGHTNESS = 255;

        private Config _Config;
  
        public LvsPnLightDevice(string deviceId, bool isSimul = false) : base(deviceId, isSimul)
        {
        }

        /// <summary>
        /// Initialize devices and connect to devices.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            // The config must be a Config, because brightness scaling later reads
            // UseNormalizedBrightness from it.
            _Config = config as Config;
            
            // An already open port is reused as it is, without reopening or running Init.
            if (this.IsPortOpen()) return ERR_OK;

            // Init runs only after a successful open, and its result becomes the activation
            // result.
            var ret = Open(_Config.ConnConfig as SerialConnConfig);
            if (ret == ERR_OK)
            {
                ret = Init();
            }
            return ret;
        }

        private int Init()
        {

            return ERR_OK;
        }
        
        protected override int DoDeactivate()
        {
            // Deactivation only closes the port; no off request is sent first.
            return Close();
        }


        /// <summary>
        /// Get the max brightness.
        /// </summary>
        public int GetMaxValue()
        {
            return MAX_BRIGHTNESS;
        }

        /// <summary>
        /// Set Brightness of light by channel.
        /// </summary>
        /// <param name="iChannel">Channel to set : {1, 2, 3, 4}</param>
        /// <param name="iValue">Brightness : {0. 255}</param>
        /// <returns>Whether the light setting was successful or not</returns>
        public bool SetLightValue(int iChannel, int iValue)
        {
            // Simulation is checked before activation, so the call succeeds even on a device that
            // was never activated.
            if (IsSimul) return true;
            
            if (!this.IsActivated) return false;

            // Scaling happens before the range check. With percentages on, 100 passes as 255 and
            // 101 fails as 258; with them off, values above 255 fail directly.
            var denormalized = DenormalizeBrightness(iValue);
            if (!IsValidChannel(iChannel) || !IsValidBrightness(denormalized))
            {
                Log.E($"Argument Error! Ch : {iChannel}, Value : {iValue}({denormalized})", nameof(SetLightValue));
                return false;
            }

            lock (LockThis)
            {
                var request = CreateSingleChannelBrightnessReqMsg(iChannel, denormalized);
                // A failed Write returns false without waiting for a reply.
                if (Write(request))
                {
                    byte[] header = new byte[LENGTH_RESPONSE_MSG];
                    var rtn = Read(header);
                    // Zero or fewer bytes read means no reply arrived, and the call fails.
                    if (!(rtn > 0))
                    {
                        Log.E($"ReadError", nameof(SetLightValue));
                        return false;
                    }
                    // Only ACK counts as success; NAK or any other byte fails.
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", nameof(SetLightValue));
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        private bool IsValidChannel(int iChannel)
        {
            return (0x01 <= iChannel && iChannel <= 0x04);
        }

        private bool IsValidBrightness(int iValue)
        {
            return (0x00 <= iValue && iValue <= MAX_BRIGHTNESS);
        }

        /*
            1byte    1    CMD_SINGLE_CHANNEL_BRIGHTNESS = 'L'
            1byte    1    Channel : 1~4, ASCII
            3byte    XXX  Brightness : 0~255, ASCII
        */
        private static byte[] CreateSingleChannelBrightnessReqMsg(int iChannel, int iValue)
        {
            // Example: channel 3 at 7 becomes 'L', '3', '0', '0', '7', CR, LF. The 0..255 check
            // guarantees the three-digit text fits positions 2 to 4.
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG];
            byte[] brightness = ConvertBrightnessIntToBytes(iValue);

            msg[0] = CMD_SINGLE_CHANNEL_BRIGHTNESS;
            msg[1] = ConvertChannelIntToByte(iChannel);
            Array.Copy(brightness, 0, msg, 2, brightness.Length);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private static byte ConvertChannelIntToByte(int iChannel)
        {
            // Adds the code of '0', so channel 4 is sent as the character '4'.
            return (byte)(iChannel + BYTE_0);
        }

        private static byte[] ConvertBrightnessIntToBytes(int iValue)
        {
            return Encoding.Default.GetBytes(ConvertBrightnessIntToString(iValue));
        }

        private static string ConvertBrightnessIntToString(int iValue)
        {
            // Zero-pads to three digits, so 7 becomes "007".
            return string.Format("{0:000}", iValue);
        }

        private static bool ValidateResponse(byte[] msg)
        {
            return msg[0] == BYTE_ACK;
        }

        /// <summary>
        /// Set the brightness by the channel to collectively operate the light source to be configured at once.
        /// </summary>
        /// <param name="values">Brightness Setting Values : [CH1 Value, CH2 Value, CH3 Value, CH4 Value}]</param>
        /// <returns>Whether the light setting was successful or not</returns>
        public bool SetLightValue(List<int> values)
        {
            if (IsSimul) return true;
            
            if (!this.IsActivated) return false;

            // Exactly four values are needed, in channel order 1 to 4. Any other count fails
            // without a log entry.
            if (!(values.Count == 4))
            {
                return false;
            }

            // Each value is checked after scaling. The log reports the 1-based channel with the
            // caller's value and its scaled form.
            var denormalized = DenormalizeBrightness(values);
            for (int ch = 0; ch < denormalized.Count; ch++)
            {
                if (!IsValidBrightness(denormalized[ch]))
                {
                    Log.E($"Argument Error! Ch : {ch + 1}, Value : {values[ch]}({denormalized[ch]})", nameof(SetLightValue));
                    return false;
                }
            }

            lock (LockThis)
            {
                var request = CreateAllChannelBrightnessReqMsg(denormalized);
                if (Write(request))
                {
                    byte[] header = new byte[LENGTH_RESPONSE_MSG];
                    var rtn = Read(header);
                    if (!(rtn > 0))
                    {
                        Log.E($"ReadError", nameof(SetLightValue));
                        return false;
                    }
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", nameof(SetLightValue));
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /*
            1byte    1    CMD_ALL_CHANNEL_BRIGHTNESS = 'A'
            3byte    XXX  Ch1 Brightness : 0~255, ASCII
            1byte    1    CMD_VALUE_SEPARATOR = ','
            3byte    XXX  Ch2 Brightness : 0~255, ASCII
            1byte    1    CMD_VALUE_SEPARATOR = ','
            3byte    XXX  Ch3 Brightness : 0~255, ASCII
            1byte    1    CMD_VALUE_SEPARATOR = ','
            3byte    XXX  Ch4 Brightness : 0~255, ASCII
        */
        private static byte[] CreateAllChannelBrightnessReqMsg(List<int> values)
        {
            // The joined text "ddd,ddd,ddd,ddd" is 15 bytes and is copied from position 1, so it
            // ends right before the CR LF at positions 16 and 17.
            byte[] msg = new byte[LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG];
            byte[] brightness = ConvertBrightnessIntToBytes(values);

            msg[0] = CMD_ALL_CHANNEL_BRIGHTNESS;
            Array.Copy(brightness, 0, msg, 1, brightness.Length);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private static byte[] ConvertBrightnessIntToBytes(List<int> values)
        {
            // Uses the first four entries; SetLightValue has already checked that the count is
            // four.
            string str = string.Format("{0},{1},{2},{3}", ConvertBrightnessIntToString(values[0]), ConvertBrightnessIntToString(values[1]), ConvertBrightnessIntToString(values[2]), ConvertBrightnessIntToString(values[3]));
            return Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// Turn off the light of the channel of the LED lighting.
        /// </summary>
        /// <param name="iChannel">Channel to turn off : {1, 2, 3, 4}</param>
        /// <returns>Whether the light off was successful or not</returns>
        public bool OffLight(int iChannel)
        {
            if (IsSimul) return true;
            
            if (!this.IsActivated) return false;

            // The channel must be 1 to 4 and is checked before any write.
            if (!IsValidChannel(iChannel))
            {
                Log.E($"Argument Error! Ch : {iChannel}", nameof(OffLight));
                return false;
            }

            lock (LockThis)
            {                
                var request = CreateSingleChannelOffReqMsg(iChannel);
                if (Write(request))
                {
                    byte[] header = new byte[LENGTH_RESPONSE_MSG];
                    var rtn = Read(header);
                    if (!(rtn > 0))
                    {
                        Log.E($"ReadError", nameof(OffLight));
                        return false;
                    }
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", nameof(OffLight));
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /*
            1byte    1    CMD_SINGLE_CHANNEL_OFF = 'E'
            1byte    1    Channel : 1~4, ASCII
        */
        private static byte[] CreateSingleChannelOffReqMsg(int iChannel)
        {
            // There is no brightness field: command 'E', the channel digit, then CR LF.
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG];

            msg[0] = CMD_SINGLE_CHANNEL_OFF;
            msg[1] = ConvertChannelIntToByte(iChannel);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private List<int> DenormalizeBrightness(List<int> values)
        {
            if (_Config.UseNormalizedBrightness)
            {
                var ret = new List<int>();

                foreach (var item in values)
                {
                    ret.Add(DenormalizeBrightness(item));
                }

                return ret;
            }

            // A copy is returned even without scaling, so the caller's list stays untouched.
            return new List<int>(values);
        }

        private int DenormalizeBrightness(int brightness)
        {
            if (_Config.UseNormalizedBrightness)
            {
                double percentage = 100.0;
                int max = GetMaxValue();
                // The integer product comes first, then division by 100.0 and Math.Round's default
                // halves-to-even rule: 50 gives 127.5, rounded to 128.
                return Convert.ToInt32(Math.Round((brightness * max / percentage)));
            }

            return brightness;
        }
    }
}
