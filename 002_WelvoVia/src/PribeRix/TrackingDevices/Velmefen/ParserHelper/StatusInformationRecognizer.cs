/*
 * Settings holder with no behavior of its own: a status type, a regex with its pattern text, a
 * line marker and two flags, all settable.
 */
using System.Text.RegularExpressions;
using DeviceStatusInformationType = TrackingDevices.Velmefen.StatusType;

namespace PribeRix.TrackingDevices.Velmefen.ParserHelper
{
	public class StatusInformationRecognizer
	{

		public DeviceStatusInformationType InformationType { get; set; }
		public string RegularExpresionMatch { get; set; }
		public Regex StatusInformationFilter { get; set; }
		public string LineDetector { get; set; }
		public bool CutFirst { get; set; }
		public bool RemoveMarker { get; set; }
	}
}
