/*
 * Drives a serial light controller with four or eight channels, where the enum value passed to the
 * constructor sets the channel count. The public methods validate the channel and brightness, then
 * choose a 4CH or 8CH frame builder. Each builder checks the port and reopens it if needed through
 * CommandBeforeCheck, writes a byte frame, and for whole-light commands reads one reply through
 * ReadString. LightValue mirrors each channel's brightness and changes only after a successful
 * write or an accepted reply, while every send that reaches the port overwrites _commError with
 * its outcome. InitInternal has to run first, because it stores the connection settings that later
 * reopens use.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Collections.Generic;
using Aurora.Api.Devices;

namespace AuroraLight.ALT
{
    class ALTLight : SerialConn, IALTLight
    {
        private string _deviceId;
        /// <summary>
        /// The integer value of _type is the channel count (4 or 8), and it serves both as the
        /// array length and as the exclusive upper bound for channel numbers.
        /// </summary>
        private eALTLightType _type; 
        /// <summary>
        /// Every send path that reaches the port overwrites this flag, so it reflects only the
        /// latest attempt; argument-validation failures leave it unchanged, and IsPortErrorInternal
        /// returns it.
        /// </summary>
        public bool _commError { get; set; } = false;
        private SerialConnConfig _connConfig;
        /// <summary>
        /// Size of the receive buffer for replies; ReadString trims the unused trailing NUL bytes
        /// after decoding.
        /// </summary>
        private readonly int BYTE_MAX = 1024;

        /// <summary>
        /// INIT
        /// </summary>
        /// <param name="deviceId"></param>
        public ALTLight(string deviceId, bool isSimul, eALTLightType type) : base(deviceId, isSimul, null)
        {
            _deviceId = deviceId;
            _type = type;
            // Sizes the mirror to the channel count; InitInternal replaces it with a zero-filled
            // array of the same length.
            LightValue = new int[(int)type];
        }

        public int[] LightValue { get; set; }

        /// <summary>
        /// 조명 연결/초기 설정
        /// </summary>
        /// <returns></returns>
        public bool InitInternal(SerialConnConfig conn)
        {
            _connConfig = conn;

            // Resets the mirror so values from an earlier session are not kept across a
            // re-initialization.
            LightValue = Enumerable.Repeat(0, (int)_type).ToArray();

            bool bLightInit = false;
            // Open returns 0 on success, and any other code counts as a failed connection.
            bLightInit = Open(_connConfig) == 0;

            if (bLightInit)
            {
                // Initialization succeeds only if the all-off command also succeeds, so the light
                // starts dark and LightValue (all zeros) matches the device.
                bLightInit = OffLightInternal() == 0;
                if(bLightInit) Log.D($"[ {_deviceId} CONNECTED ]", nameof(InitInternal));
                _commError = !bLightInit;
            }
            else
            {
                _commError = true;
            }

            return bLightInit;
        }

        /// <summary>
        /// 조명 통신 에러 여부
        /// </summary>
        /// <returns></returns>
        public bool IsPortErrorInternal()
        {
            return _commError;
        }

        /// <summary>
        /// 조명 Off
        /// </summary>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int OffLightInternal()
        {
            // Any type other than Light_4CH takes the 8CH path; across this class -9000 means the
            // transfer failed.
            if (_type == eALTLightType.Light_4CH)
            {
                if(LightCtrl_4CH_OFF()) return 0;
                else return -9000;
            }
            else
            {
                if(LightCtrl_8CH_OFF()) return 0;
                else return -9000;
            }
        }

        /// <summary>
        /// 조명 Off
        /// </summary>
        /// <param name="iChannel"></param>
        /// <returns></returns>
        public int OffLightInternal(int iChannel)
        {
            // Switching one channel off is a single-channel brightness frame with value 0; an
            // invalid channel returns -12000 without touching the port.
            if (ChannelValidCheck(iChannel))
            {
                if (_type == eALTLightType.Light_4CH)
                {
                    if (LightCtrl_4CH_CH_Send(iChannel, 0)) return 0;
                    else return -9000;
                }
                else
                {
                    if (LightCtrl_8CH_CH_Send(iChannel, 0)) return 0;
                    else return -9000;
                }
            }
            else
            {
                return -12000;
            }
        }

        /// <summary>
        /// 조명 전체 값 변경
        /// </summary>
        /// <param name="values"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int SetLightValueInternal(List<int> values)
        {
            // A list shorter than the channel count is accepted, and a longer one is rejected with
            // -12000.
            if (values.Count <= (int)_type)
            {
                // 모자라는 채널은 0으로 채우기
                if (values.Count != (int)_type)
                {
                    // For example, a 4CH light given [10, 20] gets two zeros appended to make [10,
                    // 20, 0, 0]; AddRange changes the caller's list itself.
                    int[] zeroValues = Enumerable.Repeat(0, (int)_type - values.Count).ToArray();
                    values.AddRange(zeroValues);
                }
                int[] newValues = values.ToArray();

                // 조명 채널 수에 따라 동작
                switch (_type)
                {
                    case eALTLightType.Light_4CH:
                        {
                            // The 0..255 check runs inside the ALL_Send builders, so an
                            // out-of-range entry here ends as -9000, not -12000.
                            if (LightCtrl_4CH_ALL_Send(newValues))
                            {
                                return 0; // 성공 시 0
                            }
                        }
                        break;

                    case eALTLightType.Light_8CH:
                        {
                            if (LightCtrl_8CH_ALL_Send(newValues))
                            {
                                return 0; // 성공 시 0
                            }
                        }
                        break;
                }

                return -9000;
            }
            else
            {
                Log.W($"Not supported chanel number. Check please. ( InputValueCount : {values.Count} )", nameof(SetLightValueInternal));
                return -12000;
            }
        }

        /// <summary>
        /// 조명 단독(채널) 값 변경
        /// </summary>
        /// <param name="iChannel"></param>
        /// <param name="iValue"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int SetLightValueInternal(int iChannel, int iValue)
        {
            // The channel is checked before the value, and either failure returns -12000 before
            // any frame is built or _commError is touched.
            if (ChannelValidCheck(iChannel))
            {
                if (!ValueValidCheck(iValue))
                {
                    return -12000;
                }
                else
                {
                    switch (_type)
                    {
                        case eALTLightType.Light_4CH:
                            {
                                if (LightCtrl_4CH_CH_Send(iChannel, iValue))
                                {
                                    return 0; // 성공 시 0
                                }
                            }
                            break;

                        case eALTLightType.Light_8CH:
                            {
                                if (LightCtrl_8CH_CH_Send(iChannel, iValue))
                                {
                                    return 0; // 성공 시 0
                                }
                            }
                            break;
                    }

                    return -9000;
                }
            }
            else
            {
                return -12000;
            }
        }

        /// <summary>
        /// 통신 전 체크 사항
        /// </summary>
        /// <returns></returns>
        private bool CommandBeforeCheck()
        {
            // Reopens the port once if it has closed; a previous communication error does not
            // block the command, and the next write's result sets the flag again.
            if (!IsPortOpen()) Open(_connConfig);

            // If the reopen attempt also left the port closed, the flag is set and the sender
            // returns false without writing.
            if (!IsPortOpen())
            {
                _commError = true;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// 조명상태 파라미터 유효성 체크
        /// </summary>
        /// <param name="iChannel"></param>
        /// <returns></returns>
        private bool ChannelValidCheck(int iChannel)
        {
            // The valid range is 0 to count minus 1, for example 0..3 for a 4CH light.
            if (iChannel < (int)_type && iChannel >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"Channel is not exist. Range : 0~{(int)_type - 1} Input : {iChannel}", nameof(ChannelValidCheck));
                return false;
            }
        }

        /// <summary>
        /// 값 파라미터 유효성 체크
        /// </summary>
        /// <param name="iValue"></param>
        /// <returns></returns>
        private bool ValueValidCheck(int iValue)
        {
            // Whole-light frames carry each channel as one byte, hence 0..255.
            if (iValue <= 255 && iValue >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"LightValue Range Error. Range : 0~255, Input : {iValue}", nameof(ValueValidCheck));
                return false;
            }
        }

        /// <summary>
        /// 바이트 변환
        /// </summary>
        /// <param name="readData"></param>
        /// <returns></returns>
        private string ReadString(byte[] readData)
        {
            // Reads once into the buffer and decodes it as UTF-8; a read of zero or fewer bytes
            // yields null, which every caller treats as a failed reply.
            if (Read(readData) > 0)
            {
                string readStrValue = Encoding.UTF8.GetString(readData).Trim('\0');
                return readStrValue;
            }
            else
            {
                return null;
            }
        }

        #region 조명 프로토콜 작성

        #region 4CH

        /// <summary>
        /// 4CH 조명을 채널 제어용
        /// 1채널 단일 값을 입력받아 1채널에 적용
        /// </summary>
        /// <param name="iCH"></param>
        /// <param name="iValue"></param>
        /// <returns></returns>
        private bool LightCtrl_4CH_CH_Send(int iCH, int iValue)
        {
            // The single-channel frame has seven bytes: a start byte, the channel digit, three
            // decimal digits of the value, then carriage return and line feed. No reply is read,
            // so success means only that the write succeeded.
            byte[] dataSend = new byte[7];

            try
            {
                if (!CommandBeforeCheck()) return false;

                // Pads the value to three digits, for example 75 becomes '0','7','5'.
                char[] value = iValue.ToString().PadLeft(3, '0').ToCharArray();

                dataSend[0] = 76;       //시작번호
                // Converts the channel's one-character decimal text to its character code, for
                // example channel 2 gives byte 50.
                dataSend[1] = Convert.ToByte(Convert.ToChar(iCH.ToString()));
                dataSend[2] = (byte)value[0];
                dataSend[3] = (byte)value[1];
                dataSend[4] = (byte)value[2];
                dataSend[5] = 13;
                dataSend[6] = 10;

                if (Write(dataSend))
                {
                    // The mirror is updated only after Write reports success.
                    LightValue[iCH] = iValue;
                    _commError = false;
                    return true;
                }
                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        /// <summary>
        /// 4CH 조명 전체 OFF
        /// Header + 4Byte Data + F1 + F2
        /// </summary>
        /// <returns></returns>
        private bool LightCtrl_4CH_OFF()
        {
            // The 10-byte frame is two header bytes, a zero byte, four channel bytes, an XOR
            // checksum and two footer bytes.
            byte[] dataSend = new byte[10];

            try
            {
                bool result = false;
                string replyEnd = "";
                string replyStart = "";

                byte[] readBuff = new byte[BYTE_MAX];

                dataSend = new byte[10]
                      { 0xEF, 0xEF,             // Header
                        0,
                        0,                      // CH1
                        0,                      // CH2
                        0,                      // CH3
                        0,                      // CH4
                        0,                      // Check Sum
                        0xEE, 0xEE };           // Footer

                // With every channel at zero, the XOR checksum is 0.
                dataSend[7] = Convert.ToByte(dataSend[3] ^ dataSend[4] ^ dataSend[5] ^ dataSend[6]);

                if (!CommandBeforeCheck()) return false;

                if (Write(dataSend))  //write value
                {
                    String str;
                    if ((str = ReadString(readBuff)) != null)
                    {
                        // The reply is accepted only when its first two and last two characters
                        // equal the fixed marker; a reply shorter than two characters makes
                        // Substring throw, and the catch turns that into failure.
                        replyStart = str.Substring(0, 2);
                        replyEnd = str.Substring(str.Length - 2);

                        if (replyStart == "??" && replyEnd == "??")
                        {
                            // The channels are zeroed only after a matching reply.
                            for (int i = 0; i < LightValue.Length; i++)
                            {
                                LightValue[i] = 0;
                            }
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    // A missing reply and an unmatched marker both set the error flag.
                    _commError = !result;

                    return result;
                }

                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        /// <summary>
        /// 4CH 조명 전체 값 제어용
        /// 4채널 값을 모두 입력받아 전체 채널에 적용
        /// </summary>
        /// <param name="iValue"></param>
        /// <returns></returns>
        private bool LightCtrl_4CH_ALL_Send(int[] iValue)
        {
            byte[] dataSend = new byte[10];

            try
            {
                bool result = false;
                string replyEnd = "";
                string replyStart = "";

                byte[] readBuff = new byte[BYTE_MAX];

                dataSend[0] = 0xEF;
                dataSend[1] = 0xEF;
                dataSend[2] = 0;
                // Only the first four entries are encoded, which SetLightValueInternal guarantees
                // by padding the list to exactly four.
                for (int i = 0; i < 4; i++)
                {
                    // An invalid value returns before anything is written, leaving _commError
                    // unchanged.
                    if (!ValueValidCheck(iValue[i]))
                    {
                        return false;
                    }
                    dataSend[3 + i] = Convert.ToByte(iValue[i]);
                }
                // For example, channels 10, 20, 0, 0 give the checksum 10 ^ 20 = 30.
                dataSend[7] = Convert.ToByte(dataSend[3] ^ dataSend[4] ^ dataSend[5] ^ dataSend[6]);
                dataSend[8] = 0xEE;
                dataSend[9] = 0xEE;

                if (!CommandBeforeCheck()) return false;

                if (Write(dataSend))  //write value
                {
                    String str;
                    if ((str = ReadString(readBuff)) != null)
                    {
                        replyStart = str.Substring(0, 2);
                        replyEnd = str.Substring(str.Length - 2);

                        if (replyStart == "??" && replyEnd == "??")
                        {
                            for (int i = 0; i < LightValue.Length; i++)
                            {
                                LightValue[i] = iValue[i];
                            }
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    _commError = !result;

                    return result;
                }

                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        #endregion

        #region 8CH

        /// <summary>
        /// 8CH 조명 채널 제어용
        /// 1채널 단일 값을 입력받아 1채널에 적용
        /// </summary>
        /// <param name="iCH"></param>
        /// <param name="iValue"></param>
        /// <returns></returns>
        private bool LightCtrl_8CH_CH_Send(int iCH, int iValue)
        {
            // Uses the same seven-byte layout and start byte as the 4CH single-channel frame, but
            // computes the digits arithmetically.
            byte[] dataSend = new byte[7];

            try
            {
                dataSend[0] = 0x4C;
                // Adding 48 turns 0..9 into ASCII digits, for example channel 5 becomes 53.
                dataSend[1] = Convert.ToByte(iCH + 48);
                // For example, 175 splits into 1, 7 and 5, which are sent as bytes 49, 55 and 53;
                // callers must already have checked the 0..255 range, because no range check is
                // made here.
                dataSend[2] = Convert.ToByte(iValue / 100 + 48);
                dataSend[3] = Convert.ToByte(iValue % 100 / 10 + 48);
                dataSend[4] = Convert.ToByte(iValue % 100 % 10 + 48);
                dataSend[5] = 0x0D;
                dataSend[6] = 0x0A;

                // The frame is built before the port check, so an exception while building it
                // still reaches the catch and sets _commError.
                if (!CommandBeforeCheck()) return false;

                if (Write(dataSend))  //write value
                {
                    _commError = false;
                    LightValue[iCH] = iValue;
                    return true;
                }

                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        /// <summary>
        /// 8CH 조명 전체 OFF
        /// Header + 8Byte Data + checkSum + footer
        /// </summary>
        /// <returns></returns>
        private bool LightCtrl_8CH_OFF()
        {
            // The 14-byte frame is header, a zero byte, eight channel bytes, a checksum and the
            // footer.
            byte[] dataSend = new byte[14];

            try
            {
                bool result = false;

                byte[] readBuff = new byte[BYTE_MAX];

                dataSend[0] = 0xEF;
                dataSend[1] = 0xEF;
                dataSend[2] = 0;
                for (int i = 0; i < 8; i++)
                {
                    dataSend[3 + i] = 0x00;
                }
                // The value 0x01 follows the rule in LightCtrl_8CH_ALL_Send for all-zero channels:
                // the XOR of the zeros is 0, and channel 7 plus one is 1.
                dataSend[11] = 0x01;
                dataSend[12] = 0xEE;
                dataSend[13] = 0xEE;

                if (!CommandBeforeCheck()) return false;

                if (Write(dataSend))  //write value
                {
                    String str;
                    // Unlike the 4CH path, any non-null reply counts as success, and its content
                    // is not inspected.
                    if ((str = ReadString(readBuff)) != null)
                    {
                        result = true;
                        for (int i = 0; i < LightValue.Length; i++)
                        {
                            LightValue[i] = 0;
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    _commError = !result;

                    return result;
                }
                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        /// <summary>
        /// 8CH 조명 전체 값 제어용
        /// 8채널 값을 모두 입력받아 전체 채널에 적용
        /// </summary>
        /// <param name="iValue"></param>
        /// <returns></returns>
        private bool LightCtrl_8CH_ALL_Send(int[] iValue)
        {
            byte[] dataSend = new byte[14];

            int sum = 0;

            try
            {
                bool result = false;

                byte[] readBuff = new byte[BYTE_MAX];

                dataSend[0] = 0xEF;
                dataSend[1] = 0xEF;
                dataSend[2] = 0;
                // Only the first eight entries are checked and encoded; the list was padded to
                // exactly eight.
                for (int i = 0; i < 8; i++)
                {
                    if (!ValueValidCheck(iValue[i]))
                    {
                        return false;
                    }
                    dataSend[3 + i] = Convert.ToByte(iValue[i]);
                }
                for (int i = 0; i < 7; i++)
                {
                    sum ^= iValue[i];
                }
                // Checksum is the low byte of the XOR of channels 0 to 6 with channel 7 plus one.
                // Example: all 0 except channel 7 = 10 gives 11; channel 7 at 255 gives 256, sent as 0.
                sum ^= (iValue[7] + 1);

                // The cast keeps only the low byte of the XOR result.
                dataSend[11] = (byte)sum;
                dataSend[12] = 0xEE;
                dataSend[13] = 0xEE;

                if (!CommandBeforeCheck()) return false;

                if (Write(dataSend))  //write value
                {
                    String str;
                    if ((str = ReadString(readBuff)) != null)
                    {
                        result = true;
                        // After padding, iValue has eight entries, the same length as LightValue.
                        for (int i = 0; i < iValue.Length; i++)
                        {
                            LightValue[i] = iValue[i];
                        }
                    }
                    else
                    {
                        result = false;
                    }

                    _commError = !result;

                    return result;
                }
                _commError = true;
                return false;
            }
            catch
            {
                _commError = true;
                return false;
            }
        }

        #endregion

        #endregion
    }
}
