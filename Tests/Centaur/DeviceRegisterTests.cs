/*
 * Drives a DeviceManager through DBRequestDevice requests, each run through a new
 * DeviceAdminProxy, covering add, modify, get and remove on a register kept in an XML file under a
 * temporary folder. Partway through, the manager is stopped and a second manager is started on the
 * same settings, so the later steps only see what the first manager left in the file. The steps
 * depend on their order: the ID returned by the add is the one every later request names.
 */
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using WelvoVia.Centaur;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Tests.Protocols;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class DeviceRegisterTests
    {
        [Test, Timeout(20000)]
        public void DBRequestDeviceAddsGetsModifiesRemovesAndTheRegisterSurvivesARestart()
        {
            // The test needs this file to hold no other devices, since the reload below expects
            // exactly one.
            var settings = new DeviceManagerSettings { DevicesFile = Path.Combine(CentaurTestData.NewTempDir(), "Devices.xml") };
            var manager = new DeviceManager(settings, null);
            manager.Start();

            var add = new DBRequestDevice(DeviceAction.Add)
            {
                UpdatedDeviceData = new CommunicationDevice { Label = "Truck", MsgIdentifier = "123456", IMEI = VelmefenProtocolTests.Imei },
            };
            add.Validate();
            add.ProcessThisRequest(new DeviceAdminProxy(manager));
            // The manager assigns the ID on add and returns it in the first response entry; every
            // later request addresses the device only by this number.
            uint id = add.Response[0].DeviceID;
            Assert.AreEqual(EventType.AddDevice, add.ResponseEvent);
            // The message identifier works as a lookup key, so after the add it resolves to the
            // new ID.
            Assert.AreEqual(id, manager.GetDeviceID("123456"));

            var modify = new DBRequestDevice(DeviceAction.Modify)
            {
                RequestedDeviceIDs = new List<uint> { id },
                UpdatedDeviceData = new CommunicationDevice { DeviceID = id, Label = "Van", MsgIdentifier = "654321" },
            };
            modify.ProcessThisRequest(new DeviceAdminProxy(manager));
            Assert.IsTrue(modify.DataModified);
            // Changing the message identifier drops the old key, so a lookup by the old one throws
            // instead of returning the ID.
            Assert.Throws<DeviceNotFoundException>(() => manager.GetDeviceID("123456"));
            manager.Stop();
            // The second manager reads its devices from this file, so the file must exist once the
            // first manager has stopped.
            Assert.IsTrue(File.Exists(settings.DevicesFile));

            var reloaded = new DeviceManager(settings, null);
            reloaded.Start();
            var get = new DBRequestDevice(DeviceAction.Get) { RequestAll = true };
            get.ProcessThisRequest(new DeviceAdminProxy(reloaded));
            Assert.AreEqual(1, get.Response.Count);
            Assert.AreEqual("Van", get.Response[0].Label);
            Assert.AreEqual(VelmefenProtocolTests.Imei, get.Response[0].IMEI);
            Assert.AreEqual(id, reloaded.GetDeviceID("654321"));

            var remove = new DBRequestDevice(DeviceAction.Remove) { RequestedDeviceIDs = new List<uint> { id } };
            remove.ProcessThisRequest(new DeviceAdminProxy(reloaded));
            Assert.IsTrue(remove.DataModified);
            Assert.IsFalse(reloaded.ContainsDevice(id));

            var getRemoved = new DBRequestDevice(DeviceAction.Get) { RequestedDeviceIDs = new List<uint> { id } };
            // A removed ID makes the get throw InvalidRequestException, and the request still
            // records DeviceReqError as its response event.
            Assert.Throws<InvalidRequestException>(() => getRemoved.ProcessThisRequest(new DeviceAdminProxy(reloaded)));
            Assert.AreEqual(EventType.DeviceReqError, getRemoved.ResponseEvent);

            // a modify naming several devices changes each of them
            var ids = new List<uint>();
            foreach (string identifier in new[] { "111111", "222222" })
            {
                var addOne = new DBRequestDevice(DeviceAction.Add) { UpdatedDeviceData = new CommunicationDevice { Label = identifier, MsgIdentifier = identifier } };
                addOne.ProcessThisRequest(new DeviceAdminProxy(reloaded));
                ids.Add(addOne.Response[0].DeviceID);
            }
            var group = new DBRequestDevice(DeviceAction.Modify)
            {
                RequestedDeviceIDs = new List<uint>(ids),
                UpdatedDeviceData = new CommunicationDevice { DeviceID = ids[0], GroupID = "Fleet" },
            };
            group.ProcessThisRequest(new DeviceAdminProxy(reloaded));
            CollectionAssert.AreEqual(ids, group.Response.ConvertAll(d => d.DeviceID));
            Assert.AreEqual("Fleet", reloaded.GetDevice(ids[1]).GroupID);
            reloaded.Stop();
        }
    }
}
