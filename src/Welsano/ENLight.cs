/*
 * Drives an eight-channel serial light controller by writing single bytes into device registers
 * and checking each reply for ACK. Every frame is six bytes: start-of-header, the write opcode,
 * 0x01, a register address, one data byte and end-of-transmission. Switching writes the whole
 * on/off bitmask kept in m_channelOnOffStatus. Brightness takes two exchanges: one selects the
 * channel, and the next writes a 0 to 255 step value scaled from a 0 to 100 percentage.
 * InitInternal opens the port and switches all channels off, setting the flag that
 * IsPortErrorInternal reports. Register exchanges run under lock(this).
 */
using Aurora.Api.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AuroraLight.Welsano
{
    internal class ENLight : SerialConn, IENLight
    {
        /// <summary>
        /// Holds percentages (0 to 100) as they were passed in, not the scaled byte sent to the
        /// device, and is updated only after an ACK.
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

        /// <summary>
        /// 각 채널별 On/Off 상태
        /// </summary>
        protected BitArray m_channelOnOffStatus = new BitArray(8);
        /// <summary>
        /// The getter and setter lock on the same object as the register exchanges. The getter
        /// returns the live BitArray, so when SetLightPowerStatus changes it through this property,
        /// the stored mask is updated.
        /// </summary>
        public BitArray ChannelOnOffStatus
        {
            get
            {
                lock (this)
                {
                    return m_channelOnOffStatus;
                }
            }
            set
            {
                lock (this)
                {
                    m_channelOnOffStatus = value;
                }
            }
        }

        public ENLight(string deviceId, bool isSimul, int lightChannelCount) : base(deviceId, isSimul)
        {
            _deviceId = deviceId;
            _lightChannelCount = lightChannelCount;
            LightValue = new int[lightChannelCount];
        }

        /// <summary>
        /// Packs the bits into bytes, least significant bit first, as BitArray.CopyTo does. An
        /// 8-bit array gives (8 - 1) / 8 + 1 = 1 byte; for example, bits 0 and 2 set give 0x05.
        /// </summary>
        protected static byte[] BitArrayToByteArray(BitArray bits)
        {
            byte[] ret = new byte[(bits.Length - 1) / 8 + 1];
            bits.CopyTo(ret, 0);
            return ret;
        }

        public bool InitInternal(SerialConnConfig conn)
        {
            _connConfig = conn;
            // A fresh zeroed array, so percentages from an earlier session are not reported after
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

                // Each channel costs one full-mask exchange, and each exchange clears one more bit
                // of the mask.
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
                // Entry i goes to channel i, and each entry costs two register exchanges. Every
                // entry is tried even after a failure, and an empty list returns SUCCESS.
                for(int i = 0; i < values.Count; i++)
                {
                    if (SetLightBrightness(i, values[i]) != (int)ErrorCode.SUCCESS) { result = false; }
                }

                return (result) ? (int)ErrorCode.SUCCESS : (int)ErrorCode.ERROR;
            }
            catch(Exception ex)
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

        /// <summary>
        /// 채널 제어 On/Off
        /// </summary>
        public enum _ChannelControl
        {
            Channel1 = 0x01,
            Channel2 = 0x02,
            Channel3 = 0x04,
            Channel4 = 0x08,
            Channel5 = 0x10,
            Channel6 = 0x20,
            Channel7 = 0x40,
            Channel8 = 0x80,

            /// <summary>
            /// All eight bits set, 0xFF.
            /// </summary>
            ChannelAll = Channel1 | Channel2 | Channel3 | Channel4 | Channel5 | Channel6 | Channel7 | Channel8
        }

        /// <summary>
        /// 통신 형식에 따른 명령 값
        /// </summary>
        public enum _CommandType
        {
            SendStartOfHeader = 0x01,
            SendEndOfTransmission = 0x04,

            /// <summary>
            /// An ACK reply is required after each write in this class; a NAK is checked explicitly
            /// only in SetLightBrightness.
            /// </summary>
            ReceiveAcknowledge = 0x06,
            ReceiveNegativeAcknowledge = 0x15,
        }

        /// <summary>
        /// 통신 형식 값
        /// </summary>
        public enum _OperationCode
        {
            Write = 0x00,
            /// <summary>
            /// Read takes the value 0x01; only Write is used in this class.
            /// </summary>
            Read,
        }
        
        /// <summary>
        /// 제어기 통신 명령 체계
        /// </summary>
        public enum _RegisterAddress
        {
            ReadTestRegister = 0x00,
            ReadWriteTestRegister = 0x04,
            ChannelSelectRegister = 0x20,

            StepValueRegister = 0x28,
            ChannelOnOffRegister = 0x34,
            AllChannelBrightnessReadRegister1 = 0x38,

            AllChannelBrightnessReadRegister2 = 0x3C,
            EthernetEnvironmentAddressRegister = 0x40,
            EthernetEnvironmentDataRegister = 0x44,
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
        /// Because the whole mask is rewritten each time, the local bit is updated first and the
        /// full mask is sent. This way the other channels keep their current state. The reply must
        /// be ACK.
        /// </summary>
        public bool SetLightPowerStatus(int channel, bool bOn)
        {
            try
            {
                if (!IsConnected()) { return false; }
                if (channel < 0 || (_lightChannelCount - 1) < channel) { return false; }

                lock(this)
                {
                    byte[] packetArray = new byte[6];

                    packetArray[0] = Convert.ToByte(_CommandType.SendStartOfHeader);
                    packetArray[1] = Convert.ToByte(_OperationCode.Write);
                    packetArray[2] = 0x01;
                    // The register address byte selects the on/off mask register.
                    packetArray[3] = Convert.ToByte(_RegisterAddress.ChannelOnOffRegister);

                    // The bit index equals the channel index, so channel 0 is the least
                    // significant bit of the data byte.
                    ChannelOnOffStatus.Set(channel, bOn);
                    packetArray[4] = BitArrayToByteArray(ChannelOnOffStatus)[0];

                    packetArray[5] = Convert.ToByte(_CommandType.SendEndOfTransmission);

                    string recv = "";
                    ReadExisting(packetArray, ref recv);
                    // An empty reply counts as failure, as does any first character other than
                    // ACK.
                    return recv.Length > 0 && recv[0] == (char)_CommandType.ReceiveAcknowledge;
                }
            }
            catch(Exception ex)
            {
                Log.W($"{channel}ch SetLightPowerStatus Failed. ( {ex.Message} )");
                return false;
            }
        }
        /// <summary>
        /// The percentage is scaled to 0-255 and rounded up. For example, 50 gives ceil(127.5) =
        /// 128. The frame carries no channel number, so the channel is first selected with its bit
        /// in ChannelSelectRegister, and the StepValueRegister write then applies to it.
        /// </summary>
        public int SetLightBrightness(int channel, int brightnessValue)
        {
            // Computed before validation, but invalid input returns -12000 below before this value
            // is used. For example, 100 gives 255, 1 gives ceil(2.55) = 3, and 0 gives 0.
            uint brightnessValueDpram = (uint)Math.Ceiling(LIGHT_MAX_VALUE * (brightnessValue * 0.01));
            try
            {
                if (!IsConnected()) { return (int)ErrorCode.ERR_PORT_IS_NOT_OPENED; }
                if (!ChannelValidCheck(channel)) { return -12000; }
                // Input is a percentage, 0 to 100.
                if (!ValueValidCheck(brightnessValue)) { return -12000; }

                lock (this)
                {
                    byte[] packetArray = new byte[6];

                    packetArray[0] = Convert.ToByte(_CommandType.SendStartOfHeader);
                    packetArray[1] = Convert.ToByte(_OperationCode.Write);
                    packetArray[2] = 0x01;
                    packetArray[3] = Convert.ToByte(_RegisterAddress.ChannelSelectRegister);
                    // Shifts Channel1 (0x01) left by the channel index, so channel 3 gives 0x08,
                    // the same as Channel4.
                    packetArray[4] = Convert.ToByte((int)_ChannelControl.Channel1 << channel);
                    packetArray[5] = Convert.ToByte(_CommandType.SendEndOfTransmission);

                    string recv = "";
                    ReadExisting(packetArray, ref recv);
                    // The select step must be acknowledged; otherwise -15000 is returned and no
                    // step value is written.
                    if (recv[0] != (char)_CommandType.ReceiveAcknowledge) return -15000;

                    // The same frame is reused: only the register address and data byte change,
                    // and the header, opcode, 0x01 and end bytes stay in place.
                    packetArray[3] = Convert.ToByte(_RegisterAddress.StepValueRegister);
                    packetArray[4] = Convert.ToByte(brightnessValueDpram);
                    ReadExisting(packetArray, ref recv);

                    byte response = Convert.ToByte(recv[0]);
                    bool isAck = response == (byte)_CommandType.ReceiveAcknowledge;
                    bool isNak = response == (byte)_CommandType.ReceiveNegativeAcknowledge;

                    // Only an ACK succeeds. A NAK or any other reply returns -15000, and
                    // LightValue keeps the old percentage.
                    if(isAck && !isNak)
                    {
                        LightValue[channel] = brightnessValue;
                        return (int)ErrorCode.SUCCESS;
                    }

                    return -15000;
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
            // Accepts a percentage from 0 to 100 inclusive.
            if (iValue <= 100 && iValue >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"LightValue Range Error. Range : 0~100, Input : {iValue}");
                return false;
            }
        }
    }
}
