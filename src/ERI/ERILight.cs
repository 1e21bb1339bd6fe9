/*
 * Drives a serial light controller with a configurable channel count, using text commands that end
 * in a carriage return. Brightness and on/off are separate commands: SetLightBrightness and
 * SetLightPowerStatus each send one line, and the ILight methods combine them. GetLightOn and
 * GetLightValue send a query and parse a four-token reply. LightValue and IsOn mirror each channel
 * and change only after a successful write. Sends are serialized with lock(this), the command
 * methods check IsConnected first, and caught exceptions are logged and turned into negative
 * codes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Collections.Generic;
using Aurora.Api.Devices;

namespace AuroraLight.ERI
{
    class ERILight : SerialConn, IERILight
    {
        private string _deviceId;
        /// <summary>
        /// Fixed at construction; it sets both array lengths and the bound for every channel check.
        /// </summary>
        private int _lightChannelCount;
        /// <summary>
        /// In this class only InitInternal sets the flag; the command methods report failures
        /// through their return codes instead.
        /// </summary>
        public bool _commError { get; set; } = false;
        private SerialConnConfig _connConfig;
        private readonly int BYTE_MAX = 1024;

        /// <summary>
        /// INIT
        /// </summary>
        /// <param name="deviceId"></param>
        public ERILight(string deviceId, bool isSimul, int lightChannelCount) : base(deviceId, isSimul, null)
        {
            _deviceId = deviceId;
            _lightChannelCount = lightChannelCount;
            LightValue = new int[lightChannelCount];
            IsOn = new bool[lightChannelCount];
        }

        public int[] LightValue { get; set; }
        public bool[] IsOn { get; set; }

        /// <summary>
        /// 조명 연결/초기 설정
        /// </summary>
        /// <returns></returns>
        public bool InitInternal(SerialConnConfig conn)
        {
            _connConfig = conn;

            LightValue = Enumerable.Repeat(0, _lightChannelCount).ToArray();
            IsOn = Enumerable.Repeat(false, _lightChannelCount).ToArray();

            bool bLightInit = false;
            bLightInit = Open(_connConfig) == 0;

            // Initialization only opens the port and sends no command, so the device keeps its
            // current output while the mirrors start at zero and off.
            if (bLightInit)
            {
                Log.D($"[ {_deviceId} CONNECTED ]", nameof(InitInternal));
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
            try
            {
                // Returns -17000 when the port is not connected.
                if (!IsConnected()) return -17000;

                // Every channel is tried; if any of them failed to switch off, this returns -1000.
                if (!SetAllLightPowerStatus(false)) return -1000;

                return 0;
            }
            catch (Exception e)
            {
                Log.W($"{nameof(OffLightInternal)} Failed. ( {e.Message} )", nameof(OffLightInternal));
                return -1000;
            }
        }

        /// <summary>
        /// 조명 Off
        /// </summary>
        /// <param name="iChannel"></param>
        /// <returns></returns>
        public int OffLightInternal(int iChannel)
        {
            try
            {
                if (!IsConnected()) return -17000;

                if (!SetLightPowerStatus(iChannel, false)) return -1000;

                return 0;
            }
            catch (Exception e)
            {
                Log.W($"{iChannel}ch {nameof(OffLightInternal)} Failed. ( {e.Message} )", nameof(OffLightInternal));
                return -1000;
            }
        }

        /// <summary>
        /// 조명 전체 값 변경
        /// </summary>
        /// <param name="values"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int SetLightValueInternal(List<int> values)
        {
            try
            {
                bool result = true;

                // Every index is tried even after a failure, and entries past the channel count
                // fail the check, which turns the result into -1000. A shorter list leaves the
                // remaining channels unchanged, and no channel is switched on here.
                for (int i = 0; i < values.Count; i++)
                {
                    if(SetLightBrightness(i, values[i]) != 0) result = false;
                }
                return result ? 0 : -1000;
            }
            catch (Exception e)
            {
                Log.W($"{nameof(SetLightValueInternal)} Failed. ( {e.Message} )", nameof(SetLightValueInternal));
                return -1000;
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
            try
            {
                // The brightness code (-17000, -12000 or -1000) is passed through unchanged, and
                // power is switched on only after the brightness was set.
                int result = SetLightBrightness(iChannel, iValue);
                if (result != 0) return result;

                if (!SetLightPowerStatus(iChannel, true)) return -1000;

                return 0;
            }
            catch (Exception e)
            {
                Log.W($"{iChannel}ch {nameof(SetLightValueInternal)} Failed. ( {e.Message} )", nameof(SetLightValueInternal));
                return -1000;
            }
        }

        #region AuroraRI-A1-B1-HB 조명

        /// <summary>
        /// 전체 채널 조명 On/Off
        /// </summary>
        /// <param name="on"></param>
        public bool SetAllLightPowerStatus(bool on)
        {
            // Keeps going after a failure so every channel is attempted, then reports false if any
            // attempt failed.
            bool result = true;
            for(int i = 0; i < _lightChannelCount; i++)
            {
                if (!SetLightPowerStatus(i, on)) result = false;
            }
            return result;
        }

        /// <summary>
        /// 단일 채널 조명 On/Off
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="on"></param>
        public bool SetLightPowerStatus(int channel, bool on)
        {
            try
            {
                if (!IsConnected()) return false;

                // Out-of-range channels return false here, with no log.
                if (channel < 0 || _lightChannelCount - 1 < channel) return false;

                // SetLightBrightness and the queries lock the same instance, so their command
                // lines never interleave.
                lock (this)
                {
                    // For example, switching channel 2 on sends "seton 2 1\r".
                    string requestMessage =
                        string.Format(
                            "seton {0:D} {1:G}\r",
                            channel,
                            on ? 1 : 0
                        );
                    byte[] bufSend = Encoding.UTF8.GetBytes(requestMessage);
                    if (!Write(bufSend)) return false;

                    // The on state is recorded only after the write succeeds and is never read
                    // back here.
                    IsOn[channel] = on;
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.W($"{channel}ch {nameof(SetLightPowerStatus)} Failed. ( {e.Message} )", nameof(SetLightPowerStatus));
                return false;
            }
        }

        /// <summary>
        /// 단일 채널 조명 밝기 변경
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="brightnessValue"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int SetLightBrightness(int channel, int brightnessValue)
        {
            try
            {
                if (!IsConnected()) return -17000;

                // Unlike SetLightPowerStatus, invalid arguments here are logged by the check
                // helpers and return -12000.
                if (!ChannelValidCheck(channel)) return -12000;
                if (!ValueValidCheck(brightnessValue)) return -12000;

                lock (this)
                {
                    // For example, channel 2 at 128 sends "setbrightness 2 128\r".
                    string requestMessage =
                        string.Format(
                            "setbrightness {0:D} {1:D}\r",
                            channel,
                            brightnessValue
                        );
                    byte[] bufSend = Encoding.UTF8.GetBytes(requestMessage);
                    if (!Write(bufSend)) return -1000;

                    LightValue[channel] = brightnessValue;

                    return 0;
                }
            }
            catch (Exception e)
            {
                Log.W($"{channel}ch {nameof(SetLightBrightness)} Failed. ( {e.Message} )", nameof(SetLightBrightness));
                return -1000;
            }
        }

        /// <summary>
        /// 조명상태 파라미터 유효성 체크
        /// </summary>
        /// <param name="iChannel"></param>
        /// <returns></returns>
        private bool ChannelValidCheck(int iChannel)
        {
            if (iChannel < _lightChannelCount && iChannel >= 0)
            {
                return true;
            }
            else
            {
                Log.W($"Channel is not exist. Range : 0~{_lightChannelCount - 1} Input : {iChannel}", nameof(ChannelValidCheck));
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
        /// 조명 채널 개수
        /// </summary>
        /// <returns></returns>
        public int GetChannelCount()
        {
            return _lightChannelCount;
        }

        /// <summary>
        /// 채널별 On/Off 상태 확인
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="isOn"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int GetLightOn(int channel, out bool isOn)
        {
            isOn = false;
            try
            {
                // The query methods use their own codes: -4000000 when not connected and -9000 for
                // an out-of-range channel.
                if (!IsConnected()) return -4000000;
                if (channel < 0 || _lightChannelCount - 1 < channel) return -9000;

                lock (this)
                {
                    string requestMessage =
                        string.Format(
                            "geton {0:D}\r",
                            channel
                        );

                    // Writes the query and waits for one reply line; a null reply returns -18000.
                    string resp = WriteAndReadLine(requestMessage);
                    if (resp == null) return -18000;

                    // The reply is trimmed and split on single spaces, and it must have exactly
                    // four tokens with the first equal to the command name. A reply such as "geton
                    // 0 2 1" would set isOn to true; a non-numeric token makes int.Parse throw,
                    // which the catch returns as -1000.
                    string[] retAry = resp.Trim().Split(' ');
                    if (retAry.Length == 4 && retAry[0] == "geton") // 응답 수신문이 4개인지 확인
                    {
                        int myFunction = int.Parse(retAry[1]);
                        int myChNum = int.Parse(retAry[2]);
                        isOn = int.Parse(retAry[3]) == 1;
                        return 0;
                    }
                }

                // Reached when the reply does not have the expected four-token form.
                return -12000;
            }
            catch (Exception e)
            {
                Log.W($"{channel}ch {nameof(GetLightOn)} Failed. ( {e.Message} )", nameof(GetLightOn));
                return -1000;
            }
        }

        /// <summary>
        /// 채널별 조명 광량 확인
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        /// <returns>0(성공), 기타 값(실패)</returns>
        public int GetLightValue(int channel, out int value)
        {
            value = 0;
            try
            {
                if (!IsConnected()) return -4000000;
                if (channel < 0 || _lightChannelCount - 1 < channel) return -9000;

                lock (this)
                {
                    string requestMessage =
                        string.Format(
                            "getbrightness {0:D}\r",
                            channel
                        );

                    // A null reply here reaches Trim, throws, and ends in the catch as -1000.
                    string resp = WriteAndReadLine(requestMessage);

                    string[] retAry = resp.Trim().Split(' ');
                    if (retAry.Length == 4 && retAry[0] == "getbrightness") // 응답 수신문이 4개인지 확인
                    {
                        int myFunction = int.Parse(retAry[1]);
                        int myChNum = int.Parse(retAry[2]);
                        // The fourth token becomes the reported brightness without any range
                        // check.
                        value = int.Parse(retAry[3]);
                        return 0;
                    }
                }

                return -12000;
            }
            catch (Exception e)
            {
                Log.W($"{channel}ch {nameof(GetLightValue)} Failed. ( {e.Message} )", nameof(GetLightValue));
                return -1000;
            }
        }
        #endregion
    }
}
