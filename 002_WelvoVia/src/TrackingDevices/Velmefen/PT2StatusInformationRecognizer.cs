namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Holds the information, needed to recognize a Status message type
    /// Default Spliter is ":"
    /// </summary>
    public class PT2StatusInformationRecognizer
    {
        /// <summary>
        /// The spliter, i.e. "and later :" => "Now :", "and later " is deleted.
        /// </summary>
        public string Spliter { get; set; }

        /// <summary>
        /// The type of status message.
        /// </summary>
        public StatusType Type { get; set; }

        /// <summary>
        /// Signature, which must me matched to detect the correct message type
        /// </summary>
        public string Match { get; set; }

        /// <summary>
        /// Regular Exp to extract status information from raw data (like: csq: 11 or <5555555>)
        /// </summary>
        public string Filter { get; set; }
    }
}
