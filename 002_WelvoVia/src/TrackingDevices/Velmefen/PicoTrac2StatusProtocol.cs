/*
 * Turns the plain-text status output of a tracking device into status entities. SplitMessages
 * breaks a raw message at carriage returns. Each line becomes one or more single-item messages:
 * "pos fix" lines become Fix, Lat and Lng; PID22:SE or PID20:SE lines become Temp entries; any
 * other line yields the text each recognizer's Filter matches. ParseMessage then takes one such
 * item, finds the first recognizer whose Match occurs in it, and cuts the text at that
 * recognizer's splitter so only the value is left. Both steps share the ordered _recognizers list
 * built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Centaur.Devices;
using System.Text.RegularExpressions;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Provides the methods to generate entities for the Velmefen Status Protocol which can be handled by WelvoVia.
    /// </summary>
    public class PicoTrac2StatusProtocol : DeviceProtocol
    {
        /// <summary>
        /// Order matters: ParseMessage stops at the first recognizer whose Match is a
        /// case-sensitive substring. For example, "CIMEI=123" also contains "IMEI", but CIMEI is
        /// listed earlier, so it is typed as CustomerIMEI. Likewise IMSI comes before MS, so an
        /// IMSI line is not typed as timerMS.
        /// </summary>
        private readonly List<PT2StatusInformationRecognizer> _recognizers = new List<PT2StatusInformationRecognizer>();

        /// <summary>
        /// Constructor ;-)
        /// </summary>
        public PicoTrac2StatusProtocol()
        {
            // SoftwareVersion Message matched for.: "SW-V:0.80 180809"
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = ":", Match = "SW-V", Type = StatusType.SoftwareVersion, Filter = "SW-V:.*" });
           
            // RTC Message matched for.: "RTC: 201212101625(local time = GMT+2)"
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = ":", Match = "RTC", Type = StatusType.RealTimeClock, Filter = "RTC: [\\d]*[^I].*\\)" });
            
            // Entries without a Filter are skipped by SplitMessages. They only classify the
            // "Lat=", "Lng=", "Fix=" and "TempN=" strings that ExtractGPSData and
            // ExtractTemperatureData produce.
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Lat", Type = StatusType.Latitude });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Lng", Type = StatusType.Longitude });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Vbatt", Type = StatusType.BatteryVoltage, Filter = "Vbatt=\\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "CIMEI", Type = StatusType.CustomerIMEI, Filter = "CIMEI=<\\d*>" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Imei", Type = StatusType.IMEI, Filter = "Imei=<\\d*>" });
            // The look-behind keeps this filter off "CIMEI=<...>" lines, so the customer IMEI is not
            // reported as the IMEI too.
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "IMEI", Type = StatusType.IMEI, Filter = "(?<!C)IMEI=<\\d*>" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "IMSI", Type = StatusType.IMSI, Filter = "IMSI=<\\d*>" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "GSM Firmware", Type = StatusType.GSMFirmware, Filter = "GSM Firmware=<[^<]+?>" });
            // GMPS Message matched for: GPSVersion:00A7.00.0005.00
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = ":", Match = "GPSVersion", Type = StatusType.GPSVersion, Filter = "GPSVersion:[0-9A-Za-z.]*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "MC", Type = StatusType.Mileage, Filter = "MC=\\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = ":", Match = "csq", Type = StatusType.GSMSignalStrength, Filter = "csq: \\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "TS", Type = StatusType.timerTS, Filter = "TS=\\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "MS", Type = StatusType.timerMS, Filter = "MS=\\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "NM", Type = StatusType.timerNM, Filter = "NM=\\d*" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Fix", Type = StatusType.GPSfix });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = ":", Match = "FT", Type = StatusType.FTCertyficate, Filter = "FT: <.*>" });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp0", Type = StatusType.Temp0 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp1", Type = StatusType.Temp1 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp2", Type = StatusType.Temp2 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp3", Type = StatusType.Temp3 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp4", Type = StatusType.Temp4 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp5", Type = StatusType.Temp5 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp6", Type = StatusType.Temp6 });
            _recognizers.Add(new PT2StatusInformationRecognizer { Spliter = "=", Match = "Temp7", Type = StatusType.Temp7 });
        }

        /// <see cref="DeviceProtocol.ParseMessage" />
        public override DeviceMsgContainer ParseMessage(DeviceMessage devmsg)
        {
            // If no recognizer matches, spliter stays empty. IndexOf of an empty string returns 0,
            // so the idx > 0 test leaves the text uncut and the type stays Unknown.
            string spliter = string.Empty;
            VelmefenStatus status = new VelmefenStatus();

            // The angle brackets are stripped before matching, so "Imei=<123>" becomes "Imei=123"
            // and the cut below leaves just "123".
            string strMsg = devmsg.GetMessage();

            // Remove <>
            strMsg = Regex.Replace(strMsg, "[<>]", "");

            // Check message for a known signature
            status.statusType = StatusType.Unknown;
            foreach (var recognizer in _recognizers)
            {
                // Only the first hit counts. If two signatures could both occur in an item, the
                // one listed first decides the type.
                if (strMsg.Contains(recognizer.Match))
                {
                    spliter = recognizer.Spliter;
                    status.statusType = recognizer.Type;
                    break;
                }
            }
            // Cut starting part of command
            int idx = strMsg.IndexOf(spliter, StringComparison.Ordinal);
            // The cut skips exactly one character past the first splitter. Every splitter here is
            // a single character, which is what makes this work. For example, "Vbatt=4012" has idx
            // 5, and Substring(6) gives "4012". "RTC: 2012..." is cut after the colon, and Trim
            // drops the leading space. A splitter at position 0 or as the last character leaves
            // the text whole.
            if (idx > 0 && idx + 1 < strMsg.Length)
            {
                strMsg = strMsg.Substring(idx + 1).Trim();
            }

            // Only the value is kept; VelmefenStatus.ToString returns this payload.
            status.Payload = strMsg;

            status.Medium = devmsg.Medium;
            // The connection ID of the incoming message is passed as the container's second
            // argument.
            var result = new DeviceMsgContainer(devmsg, devmsg.ConnectionID, status);
            return result;

        }

        /// <see cref="DeviceProtocol.GenerateResponseSkeleton" />
        public override object GenerateResponseSkeleton(object msg) 
        {
            throw new NotImplementedException();
        }
        
        /// <see cref="DeviceProtocol.SplitMessages"/>
        public override DeviceMessage[] SplitMessages(DeviceMessage devmsg)
        {
            List<DeviceMessage> msglist = new List<DeviceMessage>();

            // Remove end of line and split
            string msg = devmsg.GetMessage();
            // Only '\r' is a separator, so a '\n' from a CRLF pair stays at the start of the next
            // line. The regex filters look for their literal prefix anywhere in the line, so this
            // does not stop them matching.
            string[] lines = msg.Split(new[] { '\r' });

            foreach (string line in lines)
            {
                // Special case for gps position. We reach here only for pos fix command

                if (line.Contains("pos fix"))
                {
                    // The three values are taken from the numbers found in the line itself, not
                    // from the recognizer list.
                    ExtractGPSData(devmsg, msglist, line);
                }
                else if (line.Contains("PID22:SE") || line.Contains("PID20:SE")) // Temperature Sensors
                {
                    // Either PID tag sends the line to the temperature extraction; the tag's own
                    // digits are skipped there.
                    ExtractTemperatureData(devmsg, msglist, line);
                }
                else // Just extract the data with the help of regular regex.
                {
                    // Every recognizer with a Filter is tried on the same line, not just the
                    // first. For example, a line holding both "Vbatt=3900" and "csq: 11" yields
                    // two separate messages, in recognizer order.
                    foreach (var item in _recognizers)
                    {
                        if (!string.IsNullOrEmpty(item.Filter))
                        {

                            DeviceMessage newmsg = new DeviceMessage();
                            Match m = Regex.Match(line, item.Filter);
                            // A failed Match converts to an empty string, so that filter adds
                            // nothing. Each filter starts with literal text, so a successful match
                            // is never empty.
                            if (m.ToString() == string.Empty)
                            {        
                                continue;
                            }
                            // The matched fragment is encoded into a new message. That message
                            // copies the medium and connection ID of the source, so ParseMessage
                            // later sees them unchanged.
                            newmsg.MessageBytes = devmsg.Encode(m.ToString().TrimEnd('\r', '\n'));
                            newmsg.Medium = devmsg.Medium;
                            newmsg.ConnectionID = devmsg.ConnectionID;
                            msglist.Add(newmsg);
                        }
                    }
                }
            }
            return msglist.ToArray();
        }

        /// <summary>
        /// Extracts the temperature data.
        /// </summary>
        /// <param name="devmsg">The devmsg.</param>
        /// <param name="msglist">The msglist.</param>
        /// <param name="str">The STR.</param>
        private static void ExtractTemperatureData(DeviceMessage devmsg, List<DeviceMessage> msglist, string str)
        {
            // Each match is an optional minus sign followed by 1 to 9 digits; a longer digit run
            // is split into several matches. The first two matches are skipped, and the first of
            // them is the number in the PID tag. For example, matches 22, 7, 215, -30 produce
            // "Temp0=215" and "Temp1=-30".
            var tempSensors = Regex.Matches(str, @"[-]?\d{1,9}");

            // A line with two or fewer numbers adds no messages.
            for (int i = 2; i < tempSensors.Count; i++)
            {
                var newmsg = new DeviceMessage
                {
                    MessageBytes = devmsg.Encode("Temp" + (i - 2) + "=" + tempSensors[i].ToString().TrimEnd('\r', '\n')),
                    Medium = devmsg.Medium,
                    ConnectionID = devmsg.ConnectionID
                };

                msglist.Add(newmsg);
            }

        }

        /// <summary>
        /// Extracts the GPS data.
        /// </summary>
        /// <param name="devmsg">The devmsg.</param>
        /// <param name="msglist">The msglist.</param>
        /// <param name="str">The STR.</param>
        private static void ExtractGPSData(DeviceMessage devmsg, List<DeviceMessage> msglist, string str)
        {
            // The first three numbers are read as fix status, latitude and longitude, keeping any
            // minus sign. A "pos fix" line with fewer than three numbers makes the indexing below
            // throw.
            var msgsRegexMatches = Regex.Matches(str, @"[-]?\d{1,9}");

            // Status
            var newmsg = new DeviceMessage
            {
                MessageBytes = devmsg.Encode("Fix=" + msgsRegexMatches[0].ToString().TrimEnd('\r', '\n')),
                Medium = devmsg.Medium,
                ConnectionID = devmsg.ConnectionID
            };
            // Each value is re-encoded as "Name=value" so that the '=' recognizers can type and
            // cut it in ParseMessage.
            msglist.Add(newmsg);

            // Latitude
            newmsg = new DeviceMessage
            {
                MessageBytes = devmsg.Encode("Lat=" + msgsRegexMatches[1].ToString().TrimEnd('\r', '\n')),
                Medium = devmsg.Medium,
                ConnectionID = devmsg.ConnectionID
            };
            msglist.Add(newmsg);

            // Longitude
            newmsg = new DeviceMessage
            {
                MessageBytes = devmsg.Encode("Lng=" + msgsRegexMatches[2].ToString().TrimEnd('\r', '\n')),
                Medium = devmsg.Medium,
                ConnectionID = devmsg.ConnectionID
            };

            msglist.Add(newmsg);
        }

        /// <see cref="DeviceProtocol.IsResponseRequested" />
        public override bool IsResponseRequested(object data)
        {
            throw new NotImplementedException();
        }

        /// <see cref="DeviceProtocol.GenerateMessage" />
        public override DeviceMessage GenerateMessage(object data, uint deviceId)
        {
            throw new NotImplementedException();
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceType,TransportMedium)" />
        public override bool IsSupported(DeviceType devType, TransportMedium medium)
        {
            // This rejects every device type and medium combination; only the message-based
            // overload can accept input.
            return false;
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceMessage)" />
        public override bool IsSupported(DeviceMessage devmsg)
        {
            // The check runs on the raw text before brackets are removed, which is why the CIMEI
            // signature includes '<'. Values such as csq or IMSI are not keywords here, so they
            // are only accepted when a listed keyword also appears.
            if (devmsg.GetMessage().Contains("SW-V") ||
                devmsg.GetMessage().Contains("RTC") ||
                devmsg.GetMessage().Contains("pos fix") ||
                devmsg.GetMessage().Contains("gsm status") ||
                devmsg.GetMessage().Contains("app status") ||
                devmsg.GetMessage().Contains("app timer") ||
                devmsg.GetMessage().Contains("GSM Firmware") ||
                devmsg.GetMessage().Contains("GPSVersion") ||
                devmsg.GetMessage().Contains("Vbatt") ||
                devmsg.GetMessage().Contains("CIMEI=<") ||
                devmsg.GetMessage().Contains("PID22:SE") ||
                devmsg.GetMessage().Contains("PID20:SE"))
                return true;

            return false;
        }
    }
}
