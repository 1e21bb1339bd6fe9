/*
 * Wraps one of several light controller implementations behind a single Device, and the eLight
 * value given at construction picks which one. Activation settles simulation first. In simulation
 * no controller object is created, so _light stays null and every public call returns success
 * without touching hardware. Otherwise DoActivate builds the controller, opens and initializes it
 * through InitInternal, and later calls are forwarded to it. DoDeactivate closes the port, zeroing
 * the four ERI channels first.
 */
using System.Collections.Generic;
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraLight.ALT;
using AuroraLight.CALLATIX;
using AuroraLight.ERI;
using AuroraLight.IF;
using AuroraLight.LvsPn;
using AuroraLight.Welsano;

namespace AuroraLight
{
    public class LightDevice : Device
    {
        private Logger Log;

        /// <summary>
        /// Simulation requested by whoever created the device; at activation it is ORed with
        /// LightConfig.IsSimul.
        /// </summary>
        protected bool _isSimulBySetting;
        internal eLight _lightType;
        /// <summary>
        /// Null in simulation and before activation. It is internal, so the view model calls it
        /// directly and must check for null itself.
        /// </summary>
        internal ILight _light;

        public LightDevice(string deviceId, eLight light, bool isSimulBySetting = false)
        {
            this.DeviceId = deviceId;
            this.CommType = Aurora.Api.CommunicationType.Serial;
            this.Type = Aurora.Api.DeviceType.Light;
            
            this.Log = new Logger(deviceId);

            this._lightType = light;
            this._isSimulBySetting = isSimulBySetting;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // The config must be a LightConfig. The LvsPn branch passes it on, and LvsPnLight
            // throws ArgumentException unless it is actually a LvsPnLightConfig.
            LightConfig c = config as LightConfig;

            this.IsSimul = c.IsSimul || _isSimulBySetting;

            if (this.IsSimul) return ERR_OK;

            // ERI is built with 4 channels and LCP, IF, EN and PN with 8. The two ALT cases differ
            // only by their 4- or 8-channel type.
            switch (_lightType)
            {
                case eLight.ALT_4CH:
                    _light = new ALTLight(DeviceId, IsSimul, eALTLightType.Light_4CH);
                    break;
                case eLight.ALT_8CH:
                    _light = new ALTLight(DeviceId, IsSimul, eALTLightType.Light_8CH);
                    break;
                case eLight.LvsPn:
                    _light = new LvsPnLight(DeviceId, IsSimul, c);
                    break;
                case eLight.ERI:
                    _light = new ERILight(DeviceId, IsSimul, 4);
                    break;
                case eLight.LCP:
                    _light = new LCPLight(DeviceId, IsSimul, 8);
                    break;
                case eLight.IF:
                    _light = new IFLight(DeviceId, IsSimul, 8);
                    break;
                case eLight.EN:
                    _light = new ENLight(DeviceId, IsSimul, 8);
                    break;
                case eLight.PN:
                    _light = new PNLight(DeviceId, IsSimul, 8);
                    break;
            }
            // A false result from InitInternal is reported as ERR_DEV_UNKNOWN, not as a
            // communication code.
            return _light.InitInternal(config.ConnConfig as SerialConnConfig) ? ERR_OK : ERR_DEV_UNKNOWN;
        }

        protected override int DoDeactivate()
        {
            if (this.IsSimul) return ERR_OK;
            
            // ERI lights are driven to zero on channels 0 to 3 before the port closes, so they are
            // left dark; other types are closed as they are.
            if (_lightType == eLight.ERI)
            {
                for(int i=0; i<4; i++)
                {
                    this._light.SetLightValueInternal(i, 0);
                }
            }
            // Close is reached through SerialConn, so the controller object must derive from it.
            return (this._light as SerialConn).Close();
        }

        private bool Init(SerialConnConfig conn)
        {
            return _light.InitInternal(conn);
        }

        public int SetLightValue(List<int> values)
        {
            if (this.IsSimul) return ERR_OK;

            return _light.SetLightValueInternal(values);
        }

        public int SetLightValue(int iChannel, int iValue)
        {
            if (this.IsSimul) return ERR_OK;

            return _light.SetLightValueInternal(iChannel, iValue);
        }

        public bool CheckLightOnAndValue(int iValue)
        {
            if (this.IsSimul) return true;

            // Only ERI lights can be queried; for every other type the check reports false. Each
            // of the four channels must read back as on and at exactly iValue, and any read error
            // fails the whole check.
            if (_lightType == eLight.ERI)
            {
                for (int i = 0; i < 4; i++)
                {
                    bool isOn = false;
                    var rtn = (_light as ERILight).GetLightOn(i, out isOn);
                    if (rtn != ERR_OK) return false;
                    if (!isOn) return false;

                    int val = 0;
                    var rtn1 = (_light as ERILight).GetLightValue(i, out val);
                    if (rtn1 != ERR_OK) return false;
                    if (val != iValue) return false;
                }
                return true;
            }

            return false;
        }

        private int OffLight()
        {
            return _light.OffLightInternal();
        }

        private int OffLight(int iChannel)
        {
            return _light.OffLightInternal(iChannel);
        }

        private bool IsPortError()
        {
            return _light.IsPortErrorInternal();
        }

        private bool IsConnected()
        {            
            return (_light as SerialConn).IsConnected();
        }

        private int GetMaxValue()
        {
            // Only LvsPn lights report a maximum. For other types TypeCheck logs an error and this
            // method throws NotSupportedException.
            if (!TypeCheck(eLight.LvsPn))
            {
                throw new System.NotSupportedException();
            }
            return (_light as ILvsPnLight).GetMaxValueInternal();
        }

        private bool TypeCheck(eLight type)
        {
            if (type == this._lightType)
            {
                return true;
            }
            else
            {
                Log.E("This method does not support the assigned light type differently.", "TypeCheck");
                return false;
            }
        }
    }
}
