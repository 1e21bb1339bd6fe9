/*
 * Drives a four-channel LED controller over a serial line with a short ASCII protocol. Each
 * request starts with a command letter and ends in CR LF, and the controller answers with one byte
 * that must be ACK. Every write and its reply happen under LockThis, so requests from several
 * threads cannot interleave on the port. Depending on UseNormalizedBrightness, callers give a
 * 0..100 percentage that is scaled to 0..255 before sending. Each acknowledged request updates the
 * LightValue cache. InitInternal must run first, because it opens the port and switches every
 * channel off.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLight.LvsPn
{
    class LvsPnLight : SerialConn, ILvsPnLight
    {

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
        /// Total request sizes, trailing CR LF included: 'E', channel, CR, LF is 4; 'L', channel,
        /// three digits, CR, LF is 7; 'A', four three-digit values, three commas, CR, LF is 18.
        /// </summary>
        public const byte LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG = 4;
        public const byte LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG = 7;
        public const byte LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG = 18;
        /// <summary>
        /// The controller's reply is a single byte, ACK or NAK.
        /// </summary>
        public const byte LENGTH_RESPONSE_MSG = 1;

        public const int MAX_BRIGHTNESS = 255;

        /// <summary>
        /// Set by InitInternal: true when opening the port or the first all-off request failed.
        /// IsPortErrorInternal returns it.
        /// </summary>
        public bool _commError { get; set; } = false;

        protected readonly Object LockThis = new Object();

        private LvsPnLightConfig _config;
        private string _deviceId;

        /// <summary>
        /// The base SerialConn gets no config here; the connection settings arrive later through
        /// InitInternal.
        /// </summary>
        public LvsPnLight(string deviceId, bool isSimul, LightConfig config) : base(deviceId, isSimul, null)
        {
            // The derived LvsPnLightConfig is needed for its UseNormalizedBrightness flag, so a
            // plain LightConfig is rejected with an exception.
            if (config is LvsPnLightConfig)
            {
                _config = config as LvsPnLightConfig;
            }
            else
            {
                Log.E("Config Type Error!", ".ctor");
                throw new System.ArgumentException("Config Type Error!", nameof(config));
            }

            LightValue = Enumerable.Repeat(0, 4).ToArray();
            _deviceId = deviceId;
        }

        public int /*ErrCode*/ OffLightInternal()
        {
            lock (LockThis)
            {
                // Switching everything off uses the all-channel brightness command with four
                // zeros, not four single-channel off requests.
                List<int> values = Enumerable.Repeat(0, 4).ToList();

                var request = CreateAllChannelBrightnessReqMsg(values);
                // When Write fails, nothing is read, the cache is left unchanged and the method
                // returns ERR_DEV_COMMUNICATION.
                if (Write(request))
                {
                    byte[] header = new byte[LENGTH_RESPONSE_MSG];
                    var rtn = Read(header);
                    // A read of zero or fewer bytes means no reply arrived and is treated as a
                    // communication failure.
                    if (!(rtn > 0))
                    {
                        Log.E($"ReadError", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }
                    // Any byte other than ACK, NAK included, counts as a rejection.
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }

                    // The cache changes only after the controller acknowledges, so it holds what
                    // the device accepted.
                    LightValueSet(0);
                }
                else return ERR_DEV_COMMUNICATION;
            }
            return ERR_OK;
        }

        public int /*ErrCode*/ OffLightInternal(int iChannel)
        {
            // Channels are 1-based, 1 to 4. They are checked before the lock, so a bad argument
            // sends nothing.
            if (!IsValidChannel(iChannel))
            {
                Log.E($"Argument Error! Ch : {iChannel}", MethodBase.GetCurrentMethod().Name);
                return ERR_ARGUMENT;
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
                        Log.E($"ReadError", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }

                    LightValueSet(iChannel, 0);
                }
                else return ERR_DEV_COMMUNICATION;
            }

            return ERR_OK;
        }

        public int /*ErrCode*/ SetLightValueInternal(List<int> values)
        {
            // Exactly four values are required, one per channel in order 1 to 4. Any other count
            // returns ERR_ARGUMENT without logging.
            if (!(values.Count == 4))
            {
                return ERR_ARGUMENT;
            }

            // Range is checked after scaling: with normalization on, 100 becomes 255 but 101
            // becomes 258 and is rejected. The log shows the 1-based channel with both the
            // original and the scaled value.
            var denormalized = DenormalizeBrightness(values);
            for (int ch = 0; ch < denormalized.Count; ch++)
            {
                if (!IsValidBrightness(denormalized[ch]))
                {
                    Log.E($"Argument Error! Ch : {ch + 1}, Value : {values[ch]}({denormalized[ch]})", MethodBase.GetCurrentMethod().Name);
                    return ERR_ARGUMENT;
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
                        Log.E($"ReadError", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }

                    // The cache stores the caller's values, which are percentages when
                    // normalization is on, not the scaled bytes that were sent.
                    LightValueSet(values);
                }
                else return ERR_DEV_COMMUNICATION;
            }
            return ERR_OK;
        }

        public int /*ErrCode*/ SetLightValueInternal(int nCh, int nVal)
        {
            // Scaling comes first, so the 0..255 check applies to what is actually sent. For
            // example, 50 percent gives 50*255/100 = 127.5, rounded to 128.
            var denormalized = DenormalizeBrightness(nVal);
            if (!IsValidChannel(nCh) || !IsValidBrightness(denormalized))
            {
                Log.E($"Argument Error! Ch : {nCh}, Value : {nVal}({denormalized})", MethodBase.GetCurrentMethod().Name);
                return ERR_ARGUMENT;
            }

            lock (LockThis)
            {
                var request = CreateSingleChannelBrightnessReqMsg(nCh, denormalized);
                if (Write(request))
                {
                    byte[] header = new byte[LENGTH_RESPONSE_MSG];
                    var rtn = Read(header);
                    if (!(rtn > 0))
                    {
                        Log.E($"ReadError", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }
                    bool res = ValidateResponse(header);
                    if (!res)
                    {
                        Log.E($"NAK", MethodBase.GetCurrentMethod().Name);
                        return ERR_DEV_COMMUNICATION;
                    }
                    
                    LightValueSet(nCh, nVal);
                }
                else return ERR_DEV_COMMUNICATION;
            }

            return ERR_OK;
        }

        public bool InitInternal(SerialConnConfig conn)
        {            
            // Resetting the cache first means a failed open leaves all four entries at zero.
            this.LightValue = Enumerable.Repeat(0, 4).ToArray();
            
            var ret = false;

            ret = this.Open(conn) == ERR_OK;

            if (ret)
            {
                // After a successful open all channels are switched off, and only an acknowledged
                // reply counts as a working connection.
                ret = this.OffLightInternal() == ERR_OK;
                if(ret) Log.D($"[ {this._deviceId} CONNECTED ]", MethodBase.GetCurrentMethod().Name);

                _commError = !ret;
            }
            else
            {
                _commError = true;
            }

            return ret;
        }

        public int GetMaxValueInternal()
        {
            return LvsPnLight.MAX_BRIGHTNESS;
        }

        /// <summary>
        /// Last acknowledged brightness per channel, in the caller's units. Index 0 to 3 holds
        /// channel 1 to 4.
        /// </summary>
        public int[] LightValue { get; set; }

        private void LightValueSet(int iChannel, int iValue)
        {
            // Channels are numbered from 1, so channel 1 is stored at index 0.
            LightValue[iChannel - 1] = iValue;
        }

        private void LightValueSet(int iValue)
        {
            for (int i = 0; i < 4; i++)
            {
                LightValue[i] = iValue;
            }
        }

        private void LightValueSet(List<int> iValues)
        {
            // Reads only the first four entries; callers pass lists already checked to hold four.
            for (int i = 0; i < 4; i++)
            {
                LightValue[i] = iValues[i];
            }
        }

        public bool IsPortErrorInternal() {
            return _commError;
        }

        private bool IsValidChannel(int iChannel)
        {
            // Accepts 1 to 4, matching the single ASCII digit sent for the channel.
            return (0x01 <= iChannel && iChannel <= 0x04);
        }

        private bool IsValidBrightness(int iValue)
        {
            return (0x00 <= iValue && iValue <= LvsPnLight.MAX_BRIGHTNESS);
        }

        /*
            1byte    1    CMD_SINGLE_CHANNEL_BRIGHTNESS = 'L'
            1byte    1    Channel : 1~4, ASCII
            3byte    XXX  Brightness : 0~255, ASCII
        */
        private byte[] CreateSingleChannelBrightnessReqMsg(int iChannel, int iValue)
        {
            // Example: channel 2 at 128 is sent as 'L', '2', '1', '2', '8', CR, LF. The value is
            // already limited to 0..255, so its zero-padded text is exactly three bytes and fits
            // positions 2 to 4.
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG];
            byte[] brightness = ConvertBrightnessIntToBytes(iValue);

            msg[0] = CMD_SINGLE_CHANNEL_BRIGHTNESS;
            msg[1] = ConvertChannelIntToByte(iChannel);
            Array.Copy(brightness, 0, msg, 2, brightness.Length);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private byte ConvertChannelIntToByte(int iChannel)
        {
            // Adds the code of '0', so channel 1 becomes the character '1' (0x31).
            return (byte)(iChannel + BYTE_0);
        }

        private byte[] ConvertBrightnessIntToBytes(int iValue)
        {
            // Digits are single bytes in ASCII-compatible encodings such as UTF-8, so three digits
            // give three bytes.
            return Encoding.Default.GetBytes(ConvertBrightnessIntToString(iValue));
        }

        private string ConvertBrightnessIntToString(int iValue)
        {
            // Pads with leading zeros to three digits: 5 becomes "005" and 128 stays "128".
            return string.Format("{0:000}", iValue);
        }

        private bool ValidateResponse(byte[] msg)
        {
            return msg[0] == BYTE_ACK;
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
        private byte[] CreateAllChannelBrightnessReqMsg(List<int> values)
        {
            // The four values are joined as "ddd,ddd,ddd,ddd" (15 bytes) and copied from position
            // 1, which leaves bytes 16 and 17 for CR LF. All zeros gives "A000,000,000,000"
            // followed by CR LF.
            byte[] msg = new byte[LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG];
            byte[] brightness = ConvertBrightnessIntToBytes(values);

            msg[0] = CMD_ALL_CHANNEL_BRIGHTNESS;
            Array.Copy(brightness, 0, msg, 1, brightness.Length);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private byte[] ConvertBrightnessIntToBytes(List<int> values)
        {
            // Only the first four entries are formatted, so the list must hold at least four.
            string str = string.Format("{0},{1},{2},{3}", ConvertBrightnessIntToString(values[0]), ConvertBrightnessIntToString(values[1]), ConvertBrightnessIntToString(values[2]), ConvertBrightnessIntToString(values[3]));
            return Encoding.Default.GetBytes(str);
        }

        /*
            1byte    1    CMD_SINGLE_CHANNEL_OFF = 'E'
            1byte    1    Channel : 1~4, ASCII
        */
        private byte[] CreateSingleChannelOffReqMsg(int iChannel)
        {
            // A single-channel off request carries no value: the command letter, the channel
            // digit, CR, LF.
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG];

            msg[0] = CMD_SINGLE_CHANNEL_OFF;
            msg[1] = ConvertChannelIntToByte(iChannel);

            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private List<int> DenormalizeBrightness(List<int> values)
        {
            // A new list is returned either way, so the caller's list is never changed.
            if (_config.UseNormalizedBrightness)
            {
                var ret = new List<int>();

                foreach (var item in values)
                {
                    ret.Add(DenormalizeBrightness(item));
                }

                return ret;
            }

            return new List<int>(values);
        }

        private int DenormalizeBrightness(int brightness)
        {
            if (_config.UseNormalizedBrightness)
            {
                double percentage = 100.0;
                int max = GetMaxValueInternal();
                // brightness * max is computed in integers before the division by 100.0.
                // Math.Round's default rounding sends exact halves to the even neighbour, so 127.5
                // becomes 128.
                return Convert.ToInt32(Math.Round((brightness * max / percentage)));
            }

            return brightness;
        }

    }
}
