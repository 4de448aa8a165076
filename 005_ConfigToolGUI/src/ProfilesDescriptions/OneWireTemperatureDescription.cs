using System.Collections.Generic;

namespace ConfigToolGUI.ProfilesDescriptions
{
    public class ValueChangedEventArgs : System.EventArgs
    {}

    /// <summary>
    /// Always starts with eight empty device slots, and assigning ListOfDevices has no effect.
    /// </summary>
    class OneWireTemperatureDescription
    {
        public OneWireTemperatureDescription()
        {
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
            set
            {
            }
        }
    }

    public class SingleDeviceDescription
    {
        public string AdressDevice { get; set; }
        public string OffsetDevice { get; set; }
        public string Temperature { get; set; }
    }
}
