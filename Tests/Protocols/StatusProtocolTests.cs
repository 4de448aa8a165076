/*
 * Runs nine status lines through SerialProtocolTests.ProcessSerial and checks that each becomes a
 * VelmefenStatus with the expected type and payload, in input order. The "pos fix" line yields
 * three statuses, fix, latitude and longitude, so eleven results come from nine lines.
 */
using System.Linq;
using NUnit.Framework;
using TrackingDevices.Velmefen;

namespace WelvoVia.Tests.Protocols
{
    [TestFixture]
    public class StatusProtocolTests
    {
        [Test, Timeout(10000)]
        public void StatusLinesBecomeStatusValuesOfTheirType()
        {
            VelmefenStatus[] statuses = SerialProtocolTests.ProcessSerial(
                "SW-V: pit2 1.00 180809\r" +
                "RTC: 201212101625(local time = GMT+2)\r" +
                "Vbatt=4012\r" +
                "IMEI=<356000000000001>\r" +
                "GPSVersion:00A7.00.0005.00\r" +
                "CIMEI=<356000000000002>\r" +
                "IMSI=<262011234567890>\r" +
                "csq: 17\r" +
                "pos fix 1 48123456 8123456\r")
                .Select(c => (VelmefenStatus)c.ParsedMessage).ToArray();

            CollectionAssert.AreEqual(new[]
            {
                StatusType.SoftwareVersion, StatusType.RealTimeClock, StatusType.BatteryVoltage, StatusType.IMEI, StatusType.GPSVersion,
                StatusType.CustomerIMEI, StatusType.IMSI, StatusType.GSMSignalStrength,
                StatusType.GPSfix, StatusType.Latitude, StatusType.Longitude
            }, statuses.Select(s => s.statusType));
            // Keys, brackets and the colon are cut away: "IMEI=<356000000000001>" gives the bare
            // digits, and "csq: 17" gives "17".
            CollectionAssert.AreEqual(new[]
            {
                "pit2 1.00 180809", "201212101625(local time = GMT+2)", "4012", "356000000000001", "00A7.00.0005.00",
                "356000000000002", "262011234567890", "17", "1", "48123456", "8123456"
            }, statuses.Select(s => s.Payload));
        }
    }
}
