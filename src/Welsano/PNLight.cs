/*
 * Drives a serial light controller with ASCII-digit frames ending in 0x0D 0x0A. Frames are written
 * through the SerialConn base, and no reply is checked. Brightness is given as a 0 to 100
 * percentage and sent as a three-digit 0 to 255 level. Switching off sends its own short frame,
 * while switching on resends the channel's last stored percentage through SetLightBrightness.
 * InitInternal opens the port and switches every channel off, setting the flag that
 * IsPortErrorInternal reports. The other entry points wrap these calls and turn exceptions into
 * ErrorCode values.
 */
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AuroraLight.Welsano
{
    internal class PNLight : SerialConn, IPNLight
    {
        /// <summary>
        /// Stores percentages as they were passed in. SetLightPowerStatus reads this array to
        /// restore a channel, so after InitInternal zeroes it, switching on before any brightness
        /// call sends level 000.
        /// </summary>
        public int[] LightValue { get; set; }
        public bool _commError { get; set; } = false;

        private readonly int BYTE_MAX = 1024;
        private const int LIGHT_MAX_VALUE = 255;
        protected int m_timeOut = 1;
        //===================================================================================

        string _deviceId;
        int _lightChannelCount;
        SerialConnConfig _connConfig;

        public PNLight(string deviceId, bool isSimul, int lightChannelCount) : base(deviceId, isSimul)
        {
            _deviceId = deviceId;
            _lightChannelCount = lightChannelCount;
            LightValue = new int[lightChannelCount];
        }

        public bool InitInternal(SerialConnConfig conn)
        {
            _connConfig = conn;
            // A fresh zeroed array, so switching on after reconnecting restores 0 rather than an
            // earlier session's level.
            LightValue = Enumerable.Repeat(0, _lightChannelCount).ToArray();
            var result = false;

            try
            {
                result = Open(_connConfig) == (int)PortErrorCode.NONE_ERROR;

                if (result)
                {
                    // A result of 0 is taken as success of the all-off step; a port that opened
                    // but could not switch the lights off leaves _commError true.
                    result = OffLightInternal() == 0;

                    if (result) Log.D(String.Format("[ {0} CONNECTED ]", _deviceId));
                    _commError = !result;
                }
                else
                {
                    _commError = true;
                }

                return result;

            }
            catch (Exception ex)
            {
                Log.W($"InitInternal Failed. ( {ex.Message} )");
                _commError = true;
                return result;
            }
        }
        public bool IsPortErrorInternal()
        {
            return _commError;
        }
        public int OffLightInternal()
        {
            try
            {
                if (!IsConnected()) { return (int)ErrorCode.ERR_PORT_IS_NOT_OPENED; }

                if (!SetAllLightPowerStatus(false)) return (int)ErrorCode.ERROR;

                return (int)ErrorCode.SUCCESS;
            }
            catch (Exception ex)
            {
                Log.W($"OffLightInternal Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }
        public int OffLightInternal(int iChannel)
        {
            try
            {
                if (!IsConnected()) { return (int)ErrorCode.ERR_PORT_IS_NOT_OPENED; }

                if (!SetLightPowerStatus(iChannel, false)) return (int)ErrorCode.ERROR;
                return (int)ErrorCode.SUCCESS;
            }
            catch (Exception ex)
            {
                Log.W($"{iChannel}ch OffLightInternal Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }
        public int SetLightValueInternal(List<int> values)
        {
            try
            {
                bool result = true;
                // Entry i goes to channel i, and every entry is tried even after a failure. An
                // empty list sends nothing and returns SUCCESS.
                for (int i = 0; i < values.Count; i++)
                {
                    if (SetLightBrightness(i, values[i]) != (int)ErrorCode.SUCCESS) { result = false; }
                }

                return (result) ? (int)ErrorCode.SUCCESS : (int)ErrorCode.ERROR;
            }
            catch (Exception ex)
            {
                Log.W($"SetLightValueInternal Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }
        public int SetLightValueInternal(int iChannel, int iValue)
        {
            try
            {
                return SetLightBrightness(iChannel, iValue);
            }
            catch (Exception ex)
            {
                Log.W($"{iChannel}ch SetLightValueInternal Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }

        public bool SetAllLightPowerStatus(bool on)
        {
            bool result = true;
            for (int i = 0; i < _lightChannelCount; i++)
            {
                if (!SetLightPowerStatus(i, on)) { result = false; }
            }
            return result;
        }

        public bool SetLightPowerStatus(int channel, bool bOn)
        {
            try
            {
                if (!IsConnected()) { return false; }
                if (channel < 0 || (_lightChannelCount - 1) < channel) { return false; }

                // The off frame is 0x45, the first digit of the one-based channel, then 0x0D and
                // 0x0A; for channel 0 that digit is '1'. LightValue is left unchanged, so
                // switching on can restore the level.
                if (!bOn)
                {
                    byte[] packetArray = new byte[4];
                    packetArray[0] = 0x45;
                    packetArray[1] = Encoding.ASCII.GetBytes(Convert.ToString(channel + 1))[0];
                    packetArray[2] = 0x0D;
                    packetArray[3] = 0x0A;
                    return Write(packetArray, 0);
                }
                else
                {
                    // Switching on rewrites the stored percentage as a brightness frame. With a
                    // stored 0 it sends level 000.
                    return SetLightBrightness(channel, LightValue[channel]) == (int)ErrorCode.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                Log.W($"{channel}ch SetLightPowerStatus Failed. ( {ex.Message} )");
                return false;
            }
        }
        public int SetLightBrightness(int channel, int brightnessValue)
        {
            // Scaled and then truncated by the cast: 50 gives 127.5, which becomes 127; 100 gives
            // 255; 1 gives 2. This is computed before validation, but invalid input returns -12000
            // first.
            uint brightnessValueDpram = (uint)(LIGHT_MAX_VALUE * (brightnessValue * 0.01));
            try
            {
                if (!IsConnected()) { return (int)ErrorCode.ERR_PORT_IS_NOT_OPENED; }
                if (!ChannelValidCheck(channel)) { return -12000; }
                if (!ValueValidCheck(brightnessValue)) { return -12000; }

                // The seven-byte frame is 0x4C, the channel digit, three level digits, then 0x0D
                // and 0x0A.
                byte[] packetArray = new byte[7];
                packetArray[0] = 0x4C;
                packetArray[1] = Encoding.ASCII.GetBytes(Convert.ToString(channel + 1))[0];
                // D3 zero-pads to three digits, and valid input keeps the level within 0 to 255,
                // so exactly bytes 2 to 4 are filled. Channel 1 at 50 percent becomes 0x4C, '2',
                // '1', '2', '7', 0x0D, 0x0A.
                byte[] valueBytes = Encoding.ASCII.GetBytes(string.Format("{0:D3}", brightnessValueDpram));
                Array.Copy(valueBytes, 0, packetArray, 2, valueBytes.Length);
                packetArray[5] = 0x0D;
                packetArray[6] = 0x0A;

                if (Write(packetArray, 0))
                {
                    // The percentage, not the scaled level, is stored, and only after the write
                    // succeeds.
                    LightValue[channel] = brightnessValue;
                    return (int)ErrorCode.SUCCESS;
                }

                return (int)ErrorCode.ERROR;
            }
            catch (Exception ex)
            {
                Log.W($"{channel}ch SetLightBrightness Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }

        private bool ChannelValidCheck(int iChannel)
        {
            if (iChannel < _lightChannelCount && iChannel >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"Channel is not exist. Range : 0~{_lightChannelCount - 1} Input : {iChannel}");
                return false;
            }
        }
        private bool ValueValidCheck(int iValue)
        {
            // Accepts a percentage from 0 to 100 inclusive.
            if (iValue <= 100 && iValue >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"LightValue Range Error. Range : 0~255, Input : {iValue}");
                return false;
            }
        }
    }
}
