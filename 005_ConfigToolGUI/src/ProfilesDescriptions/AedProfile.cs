using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// The three AED slots of a device; the value is the index into AedProfile.SlotsAvailableProtocols.
    /// </summary>
    public enum Slots
    {
        Slot1 = 0,
        Slot2 = 1,
        Slot3 = 2
    }

    /// <summary>
    /// An AED protocol a slot can run: its name and the number written to the device.
    /// </summary>
    public class AedProtocol
    {
        public string Name { get; set; }
        public int AedNumber { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One slot: the protocols it offers and the one chosen.
    /// </summary>
    public class AedSlot
    {
        public AedSlot()
        {
            AvailableProtocols = new List<AedProtocol>();
        }

        public List<AedProtocol> AvailableProtocols { get; set; }
        public int CurrentProtocolIndex { get; set; }

        [XmlIgnore]
        public AedProtocol CurrentProtocol
        {
            get { return AvailableProtocols.ElementAtOrDefault(CurrentProtocolIndex); }
            set { CurrentProtocolIndex = AvailableProtocols.IndexOf(value); }
        }
    }

    /// <summary>
    /// AED profile: whether the AED feature is used and the protocol of each slot.
    /// </summary>
    public class AedProfile : INotifyPropertyChanged
    {
        private bool _isEditable;

        public AedProfile()
        {
            SlotsAvailableProtocols = new List<AedSlot>();
        }

        public string ProfileName { get; set; }
        public bool UseAedFeature { get; set; }
        public List<AedSlot> SlotsAvailableProtocols { get; set; }

        [XmlIgnore]
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsEditable"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return ProfileName;
        }
    }
}
