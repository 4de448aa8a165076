using System;
using System.Linq;
using System.Timers;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceConfig
{
    /// <summary>
    /// One setting with its value and status; moving to Sent starts a 5 second timer that marks it
    /// TimeOuted unless Acknowledged arrives first.
    /// </summary>
    public class ConfigurationItem
    {
        /// <summary>
        /// 5000 ms; one timer per item, so each sent setting times out on its own.
        /// </summary>
        readonly Timer _timedOut = new Timer(5000);
        
        public ConfigID CID { get; set; }
        public Std3xCommandsId Std3XCid { get; set; }
        public string ConfigValue { get; set; }
        public DateTime StateTimeStamp
        {
            get
            {
                return _lastStateChange;
            }
        }


        /// <summary>
        /// Access to the (internal) state property, which could be overwritten be the timeout to "TimeOuted".
        /// After timeout ConfigID Stated are not changeable.
        /// </summary>
        public ConfigStatus State
        {
            get
            {
                return _state;
            }
            // Once TimeOuted, every later write is dropped, including the timestamp update.
            set
            {
                //Once set 'timed out' it stays that way forever
                if (_state == ConfigStatus.TimeOuted)
                    return;

                this._lastStateChange = DateTime.UtcNow;

                // Sent starts the timer, and only Acknowledged stops it; Failure or Pending leave
                // a running timer, which will still flip the item to TimeOuted.
                if (value == ConfigStatus.Sent)
                    _timedOut.Start();

                if (value == ConfigStatus.Acknowledged)
                    _timedOut.Stop();

                this._state = value;
            }
        }

        DateTime _lastStateChange;
        ConfigStatus _state;


        ConfigurationItem()
        {
            _timedOut.Elapsed += new ElapsedEventHandler(_timedOut_Elapsed);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it can race with state writes made by the caller.
        /// </summary>
        void _timedOut_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Once set ConfigStatus to 'timed out' it stays that way forever
            State = ConfigStatus.TimeOuted;
            _timedOut.Stop();
        }

        ConfigurationItem(ConfigID configID, string configValue):this()
        {
            this.CID = configID;
            this.ConfigValue = configValue;
        }

        public ConfigurationItem(ConfigID configID, string configValue, ConfigStatus initState):this(configID, configValue)
        {
            this.State = initState;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the elapsed handler is
        /// attached and items built here time out after Sent like the others.
        /// </summary>
        public ConfigurationItem(Std3xCommandsId configID, string configValue, ConfigStatus initState):this()
        {
            this.Std3XCid = configID;
            this.ConfigValue = configValue;
            this.State = initState;
        }

        //For Export and import from DB
        public ConfigurationItem(ConfigID configID, string configValue, ConfigStatus initState, DateTime stateChangeDate)
            :this(configID, configValue, initState)
        {
            this._lastStateChange = stateChangeDate;
        }

        /// <summary>
        /// Returns a new deep copy of the object.
        /// </summary>
        /// <returns></returns>
        public ConfigurationItem DeepCopy()
        {
            ConfigurationItem copy = new ConfigurationItem(CID, ConfigValue, _state, _lastStateChange);
            copy.Std3XCid = Std3XCid;
            return copy;
        }


        /// <summary>
        /// Updates the value and the status of this config item.
        /// </summary>
        /// <param name="newValue">New value of the config item.</param>
        /// <param name="newState">New state of the config item.</param>
        /// <returns>Always returns true.</returns>
        public bool UpdateItem(string newValue, ConfigStatus newState)
        {

            if ((this.State  == ConfigStatus.Sent) && (newState == ConfigStatus.Acknowledged))
            {
                // The config value from device has precedence, since it MIGHT be that the setting has changed the parameter.

                ReceivedFromDevice(newValue);
            }
            else
            {
                State = newState;
                ConfigValue = newValue;
            }
            return true;
        }

        /// <summary>
        /// Sets the value and the state of this ConfigItem based on the data received from the device.
        /// </summary>
        /// <param name="newValueFromDevice">Value string from device.</param>
        private void ReceivedFromDevice(string newValueFromDevice)
        {
            bool matched = true;

            switch ((int)(this.CID))   //Switch is int based to allow bitmask operations with 8xIDs. Otherwise CSW generates warnings.
            {
                case (int)ConfigID.AreaIdentifier:  //Commands with parameter that can return erased in the response. Trim the leading 0 and compare text directly.

                    //By definition leading 0 are insignificant. After RTM2000 reset and 8x14 request for Area "" a setting byte array with 0s comes back. We have to trim the leading 0 to avoid false positives.
                    string trimmedFromDevice = newValueFromDevice.TrimStart('0');

                    // Example: a device reply of "00012" trims to "12" and matches a stored "12".
                    State = ((trimmedFromDevice == ConfigValue) ? ConfigStatus.Acknowledged : ConfigStatus.Failure);

                    break;

                case (int)ConfigID.AreaFlags:   //Commands with parameter that can return erased in the response. Trim the leading 0 (only 1 zero to accomle up for Area ID lenght) and compare text directly.

                    // Removes at most one leading zero, so "012" matches "12" but "0012" does not.
                    if (newValueFromDevice.Length > 0 && newValueFromDevice[0] == '0')
                        newValueFromDevice = newValueFromDevice.Remove(0, 1);

                    State = ((newValueFromDevice == ConfigValue) ? ConfigStatus.Acknowledged : ConfigStatus.Failure);


                    break;

                case (int)ConfigID.eventLogCtrlMask: //Commands that can behave as wildcard based parameters 
                    //These IDs have wildcards and therefore the behavior differs.
                    //The value in the ConfigItem defines the filter mask.
                    //The device response is created within the device ignoring the wildcard.
                    //Thereby the ConfigItem and the device setting response don't match directly.
                    //Only the bits that are no wildcard must match.

                    matched = IsWildcharedParameterFit(newValueFromDevice);
                    State = ((matched == true) ? ConfigStatus.Acknowledged : ConfigStatus.Failure);
                    break;

                case (int)ConfigID.sysOpmode: //Commands that can behave as wildcard based parameters 

                    matched = IsWildcharedParameterFit(newValueFromDevice);
                    State = ((matched == true) ? ConfigStatus.Acknowledged : ConfigStatus.Failure);
                    break;


                // These commands are acknowledged whatever the device returns.
                case (int)ConfigID.SystemHWreset:
                case (int)ConfigID.ProviderListConfGeneralListErase:
                    //Just set the state to avnowledged default also in case of "Sent" state.
                    State = ConfigStatus.Acknowledged;
                    break;

                default: //Use reasoning to avoid false positives.
                    //Configuration requests may have legal datatypes, but accepted input values from range 0..255 while the device can only accept test options, baud rates or similar.

                    if (IsSettingAcceptedByDevice(newValueFromDevice) == true)
                        State = ConfigStatus.Acknowledged;
                    else
                        State = ConfigStatus.Failure;

                    break;
            }



        }

        /// <summary>
        /// For settings that support wildcars this method returns true, if the received value is still matching the intended setting.
        /// </summary>
        /// <param name="newValueFromDevice">Setting received from the device.</param>
        /// <returns>True, if the device accepted the setting.</returns>

        private bool IsWildcharedParameterFit(string newValueFromDevice)
        {
            // Indexes the reply by the stored value's length, so a shorter reply throws
            // IndexOutOfRangeException. Example: mask "1x0" fits reply "110" and "100", not "101".
            for (int i = 0; i < ConfigValue.Length; i++)
            {
                //if the force mask has a wacard, is is NOT ascept that the received value is !0!
                if ((ConfigValue[i] != newValueFromDevice[i]) && (ConfigValue[i] != 'x'))
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// True when an empty-string setting, stored as two quote characters, comes back as an
        /// empty reply.
        /// </summary>
        private bool ParameterEmptiedSuccessfull(string newValueFromDevice)
        {
            return ((this.ConfigValue == "\"\"") && (newValueFromDevice == string.Empty));
        }

        private bool IsSettingAcceptedByDevice(string deviceSetting)
        {
            bool success = false;

            // An empty stored value counts as accepted whatever the device replies.
            if ((deviceSetting == this.ConfigValue) || (this.ConfigValue == string.Empty) || (ParameterEmptiedSuccessfull(deviceSetting)))
            {
                success = true;
            }
            else
            {
                // If the ID is in the supported request set, a mismatched reply is still taken as
                // accepted.
                SupportedRequestConfigSet supported = new SupportedRequestConfigSet();
                if (supported.IsSupported(this.CID))
                {
                    success = true;
                }

            }

            return success;
        }
    }
}
