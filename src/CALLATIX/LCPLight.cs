/*
 * Drives a multi-channel serial light controller by writing short text frames, each wrapped in STX
 * and ETX bytes, through the SerialConn base. InitInternal opens the port and then switches every
 * channel off, and the outcome sets the communication-error flag that IsPortErrorInternal reports.
 * The Off and SetLightValue entry points delegate to SetLightPowerStatus and SetLightBrightness,
 * turning exceptions into ErrorCode values. LightValue keeps the last brightness each channel
 * accepted and is replaced with zeros on each InitInternal call. Frames are built and written
 * under lock(this), so frames from different threads on one instance do not interleave.
 */
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;


namespace AuroraLight.CALLATIX
{
    internal class LCPLight : SerialConn, ILCPLight
    {
        /// <summary>
        /// Last brightness written per channel, indexed from 0; a slot changes only after its write
        /// succeeds, so a failed write leaves the previous value in place.
        /// </summary>
        public int[] LightValue { get; set; }
        /// <summary>
        /// Set only by InitInternal: true when opening the port or the initial all-off step failed
        /// or threw.
        /// </summary>
        public bool _commError { get; set; } = false;

        /// <summary>
        /// Upper bound that ValueValidCheck accepts for a brightness value.
        /// </summary>
        private readonly int BYTE_MAX = 1024;
        private const int LIGHT_MAX_VALUE = 255;
        protected int m_timeOut = 1;
        //===================================================================================

        string _deviceId;
        /// <summary>
        /// Fixes the valid channel range, 0 to _lightChannelCount - 1, used by every channel check
        /// in this class.
        /// </summary>
        int _lightChannelCount;
        SerialConnConfig _connConfig;


        const byte bySTX = 0x02;
        const byte byETX = 0x03;

        /// <summary>
        /// Single-character strings made from bySTX and byETX in the constructor, so frames can be
        /// assembled by string concatenation.
        /// </summary>
        private string STX = "";
        private string ETX = "";

        public LCPLight(string deviceId, bool isSimul, int lightChannelCount) : base(deviceId, isSimul)
        {
            _deviceId = deviceId;
            _lightChannelCount = lightChannelCount;
            LightValue = new int[lightChannelCount];

            STX = Convert.ToString(Convert.ToChar(bySTX));
            ETX = Convert.ToString(Convert.ToChar(byETX));
        }

        public bool InitInternal(SerialConnConfig conn)
        {
            _connConfig = conn;
            // A fresh zeroed array, so values from an earlier session are not reported after
            // reconnecting.
            LightValue = Enumerable.Repeat(0, _lightChannelCount).ToArray();
            var result = false;

            try
            {
                result = Open(_connConfig) == (int)PortErrorCode.NONE_ERROR;

                if (result)
                {
                    // OffLightInternal returns 0 for SUCCESS: the port was open and every channel's
                    // off command was written.
                    result = OffLightInternal() == 0;

                    if (result) Log.D(String.Format("[ {0} CONNECTED ]", _deviceId));
                    // A port that opened but failed the all-off step still counts as a
                    // communication error.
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
                // If an exception is thrown, _commError is set.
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

                // SetAllLightPowerStatus keeps trying the remaining channels after one fails, so
                // ERROR here can come back even though other channels were switched off.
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
                // empty list sends nothing and returns SUCCESS; entries past the channel count
                // fail the channel check and make the result ERROR.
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
            // With zero channels the loop never runs and the result stays true.
            for (int i = 0; i < _lightChannelCount; i++)
            {
                if (!SetLightPowerStatus(i, on)) { result = false; }
            }
            return result;
        }

        /// <summary>
        /// Frame layout: STX, channel digits, 'o' for on or 'f' for off, ETX. For example, channel
        /// 2 on is sent as STX "2o" ETX. An out-of-range channel, a closed port or a failed write
        /// returns false.
        /// </summary>
        public bool SetLightPowerStatus(int channel, bool bOn)
        {
            try
            {
                if (!IsConnected()) { return false; }
                if (channel < 0 || (_lightChannelCount - 1) < channel) { return false; }



                // Serializes frame writes with SetLightBrightness on the same instance.
                lock (this)
                {

                    if (bOn)
                    {
                        string strCommand = "" + STX + channel + "o" + ETX;

                        return base.Write(strCommand);
                    }
                    else
                    {
                        string strCommand = "" + STX + channel + "f" + ETX;

                        return base.Write(strCommand);
                    }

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
            try
            {
                if (!IsConnected()) { return (int)ErrorCode.ERR_PORT_IS_NOT_OPENED; }
                // An invalid channel or value returns -12000 rather than an ErrorCode member, and
                // nothing is written.
                if (!ChannelValidCheck(channel)) { return -12000; }
                if (!ValueValidCheck(brightnessValue)) { return -12000; }

                lock (this)
                {
                    // LightValueString pads the value to four digits; for channel 1 and value 75
                    // the frame is STX "1w0075" ETX.
                    string v = LightValueString(Convert.ToString(brightnessValue));

                    string strCommand = "" + STX + channel + "w" + v + ETX;

                    if (base.Write(strCommand))
                    {
                        // Stored only once the write reports success.
                        LightValue[channel] = brightnessValue;
                        return (int)ErrorCode.SUCCESS;
                    }

                    return (int)ErrorCode.ERROR;
                }
            }
            catch (Exception ex)
            {
                Log.W($"{channel}ch SetLightBrightness Failed. ( {ex.Message} )");
                return (int)ErrorCode.ERROR;
            }
        }



        private bool ChannelValidCheck(int iChannel)
        {
            // With 4 channels, inputs 0 to 3 pass and 4 is rejected and logged.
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
            if (iValue <= BYTE_MAX && iValue >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"LightValue Range Error. Range : 0~255, Input : {iValue}");
                return false;
            }
        }
        private string LightValueString(string sNum)
        {
            string newStr = "";
            // Left-pads with zeros to four characters: "7" becomes "0007" and "255" becomes
            // "0255"; strings of four or more characters are returned unchanged.
            if (sNum.Length < 4)
            {
                for (var i = 0; i < (4 - sNum.Length); i++)
                {
                    newStr = newStr + "0";
                }
                newStr = newStr + sNum;

            }
            else
            {
                newStr = sNum;
            }
            return newStr;
        }
    }
}
