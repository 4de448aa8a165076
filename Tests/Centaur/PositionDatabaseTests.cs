/*
 * Writes positions, and in one test a maintenance row, into two SQLite-backed history stores and
 * reads them back through client requests, before and after a Stop and Start on the same file.
 * Each test stores three positions for device 7 with speeds 10, 20 and 30, then queries with a
 * minimum speed of 15, so only 30 and 20 come back, newest first. The first test also writes a
 * position for device 8, which the device filter must keep out of the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using TrackingDevices.Positioning;
using TrackingDevices.Velmefen.Maintenance;
using WelvoVia.Centaur;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Centaur.PositionDatabase;
using WelvoVia.Centaur.PositionDatabase.Maintenance;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class PositionDatabaseTests
    {
        private static UnifiedPositionMessage Position(uint deviceID, int speed)
        {
            // Builds a parsed event for the given device and speed, then converts it with
            // UniPosConverter into the message type the databases store.
            return new UniPosConverter().Convert(CentaurTestData.ParsedEvent(deviceID, speed));
        }

        private static List<UnifiedPositionMessage> ReadPositions(IUIRequestHandler db, uint deviceID)
        {
            // The filter keeps positions with Speed of at least 15 and caps the result at 10 rows;
            // with writes at 10, 20 and 30, only the last two pass.
            var request = new PositionDBRequest { RequestedDevice = deviceID };
            request.FilterOption.FilterProperty = "Speed";
            request.FilterOption.FilterMinValue = "15";
            request.FilterOption.MaxCount = 10;
            // HandleClientRequest takes its argument by ref, so the request goes through a
            // base-typed local; the results are then read from the original request object.
            ClientRequestBase r = request;
            db.HandleClientRequest(ref r);
            return request.GetPositionResponse();
        }

        private static void AssertNewestFirst(List<UnifiedPositionMessage> positions)
        {
            Assert.AreEqual(2, positions.Count);
            // Index 0 holds speed 30, the last one written, which shows the rows come back newest
            // first.
            Assert.AreEqual(30f, ((GPSPositionExt)positions[0].DevicePosition).Speed, 1e-3);
            Assert.AreEqual(20f, ((GPSPositionExt)positions[1].DevicePosition).Speed, 1e-3);
            Assert.AreEqual(7u, positions[0].DeviceID);
            // stored in UTC, so read back as UTC
            Assert.AreEqual(DateTimeKind.Utc, ((GPSPositionExt)positions[0].DevicePosition).GPSTime.Kind);
            Assert.AreEqual(DateTimeKind.Utc, positions[0].ReceiveTime.Kind);
        }

        [Test, Timeout(20000)]
        public void TelicPositionDatabaseReadsBackNewestFirstAndRestarts()
        {
            string file = Path.Combine(CentaurTestData.NewTempDir(), "db", "Positions.sqlite");
            // The db subfolder is never created by the test, so the existence check after Start
            // shows the database creates the path itself.
            var db = new TelicPositionDatabase(new HistoryDBSettingsBase { FileName = file });
            db.Start();
            Assert.IsTrue(File.Exists(file));
            foreach (int speed in new[] { 10, 20, 30 })
                db.Write(Position(7, speed));
            db.Write(Position(8, 40));

            AssertNewestFirst(ReadPositions(db, 7));

            db.Stop();
            // Restarting on the same file must return the same two rows, so the data read back
            // comes from the file.
            db.Start();
            AssertNewestFirst(ReadPositions(db, 7));
            db.Stop();
        }

        [Test, Timeout(20000)]
        public void SQLiteDatabaseReadsPositionsAndMaintenanceRows()
        {
            string file = Path.Combine(CentaurTestData.NewTempDir(), "History.sqlite");
            // Each stored type maps to a table driver named after its table; the maintenance
            // request below selects its table by that same name.
            var drivers = new Dictionary<Type, SQLiteTableDriver>
            {
                { typeof(UnifiedPositionMessage), new UnifiedPosAdapter("Pos") },
                { typeof(MaintenanceDataSet), new MaintenanceStatusAdapter("Maintenance") },
            };
            var db = new SQLiteDatabase(new HistoryDBSettingsBase { FileName = file }, drivers);
            db.Start();
            foreach (int speed in new[] { 10, 20, 30 })
                db.Write(Position(7, speed));
            // The time is built with an unspecified kind, yet the row must come back marked as
            // UTC, as asserted below.
            var time = new DateTime(2012, 1, 1, 12, 0, 0);
            db.Write(new MaintenanceDataSet { DeviceID = 7, ReceiveTime = time, TimeStamp = time, StatusType = StatusID.BatteryVoltage, StatusValue = 3.9 });

            db.Stop();
            db.Start();
            AssertNewestFirst(ReadPositions(db, 7));

            var maintenance = new UniversalDatabaseRequest { RequestedDevice = 7 };
            maintenance.FilterOption.TableName = "Maintenance";
            // The response type tells this generic request what to produce; GetResponse then
            // yields a list of objects, here holding one MaintenanceDataSet.
            maintenance.SetResponseType(EventType.StatusReportResponse);
            maintenance.Validate();
            ClientRequestBase r = maintenance;
            db.HandleClientRequest(ref r);
            var rows = (List<object>)maintenance.GetResponse();
            Assert.AreEqual(1, rows.Count);
            var row = (MaintenanceDataSet)rows[0];
            Assert.AreEqual(StatusID.BatteryVoltage, row.StatusType);
            // StatusValue comes back as an object, so it is converted to double before being
            // compared with 3.9.
            Assert.AreEqual(3.9, Convert.ToDouble(row.StatusValue), 1e-9);
            Assert.AreEqual(DateTimeKind.Utc, row.TimeStamp.Kind);
            db.Stop();
        }
    }
}
