/*
 * Backs a light control panel with a brightness slider, a channel selector and buttons for one
 * channel or for all channels. It looks up the LightDevice by id and calls its controller object
 * directly. Every device call is therefore guarded by a null check and does nothing in simulation
 * or before activation. buttonOnOffToggle[i] true means channel i was switched off, and
 * strButtonOnOff shows the action the button will perform next on the selected channel.
 */
using System;
using System.Collections.Generic;
using Aurora;
using Aurora.View;
using System.Windows.Input;
using Aurora.Api;
using Aurora.Api.Devices;
using System.Windows;

namespace AuroraLight.View
{
    public class UCLightViewModel : NotifyPropertyChangedBase
    {
        LightDevice _LightDevice;

        private int _nSliderValue;
        public int nSliderValue
        {
            get { return _nSliderValue; }
            set {
                // Any exception from the device call is discarded. The slider still keeps the new
                // value, because SetProperty stored it first.
                try
                {
                    // The device is written only when the value actually changes, and only on the
                    // channel currently selected while it is not switched off.
                    if (SetProperty(ref _nSliderValue, value))
                    {
                        // The null-conditional index is needed because the constructor can set the
                        // slider before the toggle array exists.
                        if (_LightDevice != null && _LightDevice._light != null && buttonOnOffToggle?[cbChannel] != true)
                            _LightDevice._light.SetLightValueInternal(cbChannel, value);
                    }
                }
                catch(Exception) {
                    
                }
            }
        }

        private int _nSliderMax;
        public int nSliderMax
        {
            get { return _nSliderMax; }
            set { SetProperty(ref _nSliderMax, value); }
        }

        private int _nChannel;
        public int nChannel
        {
            get { return _nChannel; }
            set { SetProperty(ref _nChannel, value); }
        }

        private bool[] _buttonOnOffToggle;
        public bool[] buttonOnOffToggle
        {
            get { return _buttonOnOffToggle; }
            set { SetProperty(ref _buttonOnOffToggle, value); }
        }

        private string _strButtonOnOff;
        public string strButtonOnOff
        {
            get { return _strButtonOnOff; }
            set { SetProperty(ref _strButtonOnOff, value); }
        }

        private List<int> _lsChannel;
        public List<int> lsChannel
        {
            get { return _lsChannel; }
            set { SetProperty(ref _lsChannel, value); }
        }
        
        /// <summary>
        /// Selecting a channel only refreshes the button label. The value indexes
        /// buttonOnOffToggle, so it must be below the channel count.
        /// </summary>
        private int _cbChannel;
        public int cbChannel {
            get { return _cbChannel; }
            set
            {
                _cbChannel = value;
                if (buttonOnOffToggle[_cbChannel])
                    strButtonOnOff = "ON";
                else
                    strButtonOnOff = "OFF";
            }
        }

        /// <summary>
        /// Copy of nChannel, used as the loop bound by the constructor and by the all-on and
        /// all-off commands.
        /// </summary>
        private int nChannelMax;
        
        public ICommand CMD_LightOnOff { get; }
        public ICommand CMD_ALLLightOn { get; }
        public ICommand CMD_ALLLightOff { get; }

        public UCLightViewModel(IAuroraEnvironment aurora, string deviceId, int LightVal)
        {
            _LightDevice = aurora.DeviceManager[deviceId] as LightDevice;
            
            // Non-ERI lights get 8 channels and a 0..100 slider. ERI lights get 4 channels and a
            // 0..255 slider that starts at LightVal.
            nSliderMax = 100;
            nSliderValue = 0;

            if (_LightDevice!=null && _LightDevice._lightType == eLight.ERI)
            {
                nChannel = 4;
                nSliderMax = 255;
                nSliderValue = LightVal;
            }
            else
                nChannel = 8;

            // The channels offered for selection are numbered from 0.
            if (lsChannel != null)
                lsChannel.Clear();
            else
                lsChannel = new List<int>();

            nChannelMax = nChannel;
            for (int i = 0; i < nChannelMax; i++)
                lsChannel.Add(i);

            buttonOnOffToggle = new bool[nChannel];
            // Every channel starts marked as on and, when a controller exists, is sent the
            // starting slider value.
            for (int i = 0; i < nChannelMax; i++)
            {
                buttonOnOffToggle[i] = false;

                if (_LightDevice != null && _LightDevice._light != null)
                {
                    _LightDevice._light.SetLightValueInternal(i, nSliderValue);
                }
            }
                
            strButtonOnOff = "OFF";
            
            CMD_LightOnOff = new DelegateCommand(LightOnOff);
            CMD_ALLLightOn = new DelegateCommand(ALLLightOn);
            CMD_ALLLightOff = new DelegateCommand(ALLLightOff);

        }

        /// <summary>
        /// Toggles the selected channel. A channel marked off is sent the current slider value, a
        /// channel marked on is switched off, and the label flips to match.
        /// </summary>
        private void LightOnOff(object obj)
        {
            if (_LightDevice != null && _LightDevice._light != null)
            {
                if (buttonOnOffToggle[cbChannel])
                {
                    _LightDevice._light.SetLightValueInternal(cbChannel, nSliderValue);
                    buttonOnOffToggle[cbChannel] = false;
                    strButtonOnOff = "OFF";
                }
                else
                {
                    _LightDevice._light.OffLightInternal(cbChannel);
                    buttonOnOffToggle[cbChannel] = true;
                    strButtonOnOff = "ON";
                }
            }
        }

        private void ALLLightOn(object obj)
        {
            if (_LightDevice != null && _LightDevice._light != null)
            {
                // Sends the slider value to every channel and marks them all on, leaving the label
                // at "OFF".
                for (int i=0; i<nChannelMax; i++)
                {
                    _LightDevice._light.SetLightValueInternal(i, nSliderValue);
                    buttonOnOffToggle[i] = false;
                    strButtonOnOff = "OFF";
                }
            }
        }
        private void ALLLightOff(object obj)
        {
            if (_LightDevice != null && _LightDevice._light != null)
            {
                // Switches every channel off and marks each one so, leaving the label at "ON".
                for (int i = 0; i < nChannelMax; i++)
                {
                    _LightDevice._light.OffLightInternal(i);
                    buttonOnOffToggle[i] = true;
                    strButtonOnOff = "ON";
                }
            }
        }

        /// <summary>
        /// Rebuilds the selectable channel list as 0 to nChannelMax - 1. The parameter shadows the
        /// field, which stays unchanged.
        /// </summary>
        private void SetChannelMax(int nChannelMax)
        {
            lsChannel.Clear();
            for (int i = 0; i < nChannelMax; i++)
                lsChannel.Add(i);
        }
        private void SetLightDevice(ILight LightDevice)
        {
            // Replaces the controller object inside the device, so _LightDevice must not be null
            // here.
            _LightDevice._light = LightDevice;
        }
    }
}
