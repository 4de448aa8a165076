/*
 * Describes one-wire temperature settings: an autoscan timeout and mode plus eight device slots
 * made at construction. Each slot holds an address, an offset and a temperature that notifies
 * bound views when set. ValueChangedEventArgs carries no data.
 */
using System.Collections.Generic;

namespace ConfigToolGUI.ProfilesDescriptions
{
    public class ValueChangedEventArgs : System.EventArgs
    {}

    class OneWireTemperatureDescription
    {
        public OneWireTemperatureDescription()
        {
            // The field is not reassigned here, so ListOfDevices and AvailableTemperatureSlots
            // return this same list.
            for (int i = 0; i < 8; i++)
            {
                _listOfDevices.Add(new SingleDeviceDescription());
            }
        }

        public string AutoscanTimeout { get; set; }
        public string AutoscanMode { get; set; }
        List<SingleDeviceDescription> _listOfDevices = new List<SingleDeviceDescription>();

        public List<SingleDeviceDescription> ListOfDevices
        {
            get { return _listOfDevices; }
            // The setter discards its value, so assigning a new list has no effect and callers
            // must change the existing items.
            set
            {
            }
        }

        /// <summary>
        /// The same slots under the name the status handling uses to store temperatures.
        /// </summary>
        public List<SingleDeviceDescription> AvailableTemperatureSlots
        {
            get { return _listOfDevices; }
        }
    }

    public class SingleDeviceDescription : System.ComponentModel.INotifyPropertyChanged
    {
        private string _temperature;
        public string AdressDevice { get; set; }
        public string OffsetDevice { get; set; }
        public string Temperature
        {
            get { return _temperature; }
            set
            {
                _temperature = value;
                // Copying the handler to a local keeps a subscriber that detaches after the null
                // check from causing a null call. The event fires even when the value is
                // unchanged.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs("Temperature"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
