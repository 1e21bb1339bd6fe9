/*
 * Drives a serial light controller with fixed six-byte binary frames (0x02, a channel digit, three
 * payload bytes, 0x03) written through the SerialConn base. InitInternal opens the port and
 * switches every channel off, recording failure in the flag that IsPortErrorInternal reports. The
 * Off and SetLightValue entry points delegate to SetLightPowerStatus and SetLightBrightness and
 * turn exceptions into ErrorCode values. Channels are numbered from 0 in the API and sent to the
 * device as channel + 1. LightValue keeps the last brightness each channel accepted.
 */
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AuroraLight.IF
{
    internal class IFLight : SerialConn, IIFLight
    {
        public int[] LightValue { get; set; }
        public bool _commError { get; set; } = false;

        private readonly int BYTE_MAX = 1024;
        private const int LIGHT_MAX_VALUE = 255;
        protected int m_timeOut = 1;
        //===================================================================================

        string _deviceId;
        int _lightChannelCount;
        SerialConnConfig _connConfig;

        public IFLight(string deviceId, bool isSimul, int lightChannelCount) : base(deviceId, isSimul)
        {
            _deviceId = deviceId;
            _lightChannelCount = lightChannelCount;
            LightValue = new int[lightChannelCount];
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

				// Serializes frame writes with SetLightBrightness on the same instance.
				lock (this)
				{
					byte[] packet = new byte[6];

					// Only the first character of the one-based channel number goes into the
					// frame, so channel 0 gives '1'.
					char ch = (channel + 1).ToString()[0];
					string sw = string.Empty;

					if (bOn)
                    {
						// On frames carry the one-based channel number followed by ON, and off
						// frames carry OFF. For channel 0 switched on, the bytes are 0x02, '1',
						// '1', 'O', 'N', 0x03.
						sw = string.Format("{0:D}ON", channel + 1);
                    }
					else
                    {
						sw = "OFF";					
                    }

					// The frame takes exactly the first three bytes of sw as its payload.
					byte[] array = Encoding.UTF8.GetBytes(sw);

					packet[0] = 0x02;
					packet[1] = Convert.ToByte(ch);
					packet[2] = array[0];
					packet[3] = array[1];
					packet[4] = array[2];
					packet[5] = 0x03;

					return Write(packet, 0);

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
				// An invalid channel or value returns -12000 and nothing is sent.
				if (!ChannelValidCheck(channel)) { return -12000; }
				if (!ValueValidCheck(brightnessValue)) { return -12000; }

				lock (this)
				{
					byte[] packet = new byte[6];

					char ch = (channel + 1).ToString()[0];
					// D3 pads to three digits, and ValueValidCheck keeps the value within 0 to
					// 255, so the payload fills bytes 2 to 4. Channel 2 with value 75 is sent as
					// 0x02, '3', '0', '7', '5', 0x03.
					string val = brightnessValue.ToString("D3");

					packet[0] = 0x02;
					packet[1] = Convert.ToByte(ch);
					packet[2] = Convert.ToByte(val[0]);
					packet[3] = Convert.ToByte(val[1]);
					packet[4] = Convert.ToByte(val[2]);
					packet[5] = 0x03;
					
					if (Write(packet, 0))
					{
						// Stored only after the write reports success.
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
            if(iChannel < _lightChannelCount && iChannel >= 0)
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
            // Accepts 0 to LIGHT_MAX_VALUE (255) inclusive.
            if (iValue <= LIGHT_MAX_VALUE && iValue >= 0)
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
