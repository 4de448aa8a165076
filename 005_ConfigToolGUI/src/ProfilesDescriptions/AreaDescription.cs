using System.Collections.Generic;
using System.Xml.Serialization;

namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// One rectangular area: centre in microdegrees (as text, the way the device sends it) and
    /// half side lengths in metres. Areas with the same number, centre and sides are equal.
    /// </summary>
    public class AreaDescription
    {
        public AreaDescription()
        {
        }

        public AreaDescription(string usersName, int id, string centerLongitude, string centerLatitude, int aHalfSideLength, int bHalfSideLength)
        {
            UsersName = usersName;
            AreaIdentifier = id;
            CenterLongitude = centerLongitude;
            CenterLatitude = centerLatitude;
            AHalfSideLength = aHalfSideLength;
            BHalfSideLength = bHalfSideLength;
        }

        public string UsersName { get; set; }
        public int AreaIdentifier { get; set; }
        public string CenterLatitude { get; set; }
        public string CenterLongitude { get; set; }
        public int AHalfSideLength { get; set; }
        public int BHalfSideLength { get; set; }

        /// <summary>
        /// The area number under the name the map code uses.
        /// </summary>
        [XmlIgnore]
        public int ID
        {
            get { return AreaIdentifier; }
            set { AreaIdentifier = value; }
        }

        public AreaDescription GetCopy()
        {
            return (AreaDescription)MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            var other = obj as AreaDescription;
            return other != null &&
                   AreaIdentifier == other.AreaIdentifier &&
                   CenterLatitude == other.CenterLatitude &&
                   CenterLongitude == other.CenterLongitude &&
                   AHalfSideLength == other.AHalfSideLength &&
                   BHalfSideLength == other.BHalfSideLength;
        }

        public override int GetHashCode()
        {
            return AreaIdentifier ^ AHalfSideLength ^ (BHalfSideLength << 8) ^ (CenterLatitude ?? "").GetHashCode() ^ (CenterLongitude ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// A named set of areas.
    /// </summary>
    public class SingleAreaProfile
    {
        public SingleAreaProfile()
        {
            areas = new List<AreaDescription>();
        }

        public string profileName { get; set; }
        public bool isPredefined { get; set; }
        public string FileName { get; set; }
        public List<AreaDescription> areas { get; set; }

        public override string ToString()
        {
            return profileName;
        }
    }
}
