/*
 * Drives a device configuration observer through the communication gateway. A parsed serial CONFIG
 * response is injected by a relay communicator and must raise ConfigUpdated with the device's
 * values. After Stop, the observer's settings file must let a second observer answer a
 * last-known-config request. Both observers share the same device manager, gateway and relay, so
 * only the file carries configuration across the restart. The test starts the gateway and each
 * observer before sending them messages or requests.
 */
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.DeviceObserver;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class DeviceConfigObserverTests
    {
        [Test, Timeout(20000)]
        public void ConfigMessageUpdatesLastKnownConfigWhichSurvivesARestart()
        {
            // One new folder per run holds both the devices file and the observer's configuration
            // file.
            string dir = CentaurTestData.NewTempDir();
            var devices = new DeviceManager(new DeviceManagerSettings { DevicesFile = Path.Combine(dir, "Devices.xml") }, null);
            // MsgIdentifier 123456 matches the ClientID given to the message below and the
            // DeviceID checked in the update.
            devices.AddDevice(new CommunicationDevice { Label = "Truck", MsgIdentifier = "123456" });
            var gateway = new CommunicationGateway(devices, new UniPosConverter());
            var relay = new RelayCommunicator();
            gateway.AddCommunicator(TransportMedium.Serial, relay);
            gateway.Start();
            var settings = new ConfigObserverSettingsBase { FileName = Path.Combine(dir, "cfg", "DeviceConfigs.xml") };

            var observer = new DeviceConfigObserver(settings, gateway, devices);
            observer.Start();
            DeviceConfig updated = null;
            observer.ConfigUpdated += (s, e) => updated = e.UpdatedConfigObservation;
            // The response carries three comma-separated values. The test expects the first as
            // phoneWelvoVia and the third as phoneEmergency, with the middle one left empty.
            DeviceMsgContainer config = new VelmefenSerialProtocol().ParseMessage(CentaurTestData.Serial("RESPONSE:CONFIG=+4917012345,,+4917099999"));
            config.ClientID = 123456;
            // The assertions follow with no wait, so the ConfigUpdated handler is expected to have
            // run within this call.
            relay.Receive(config);

            Assert.IsNotNull(updated);
            Assert.AreEqual(123456u, updated.DeviceID);
            Assert.AreEqual("+4917012345", updated.ConfigValues[ConfigID.phoneWelvoVia].Value);
            // The test relies on the observer's Stop to have written the file checked next.
            observer.Stop();
            Assert.IsTrue(File.Exists(settings.FileName));

            // A second observer on the same settings file must read back what the first one saved.
            var restored = new DeviceConfigObserver(settings, gateway, devices);
            restored.Start();
            var request = new DeviceConfigRequest
            {
                ConfigAction = ConfigRequestType.GetLastKnownConfig,
                Configuration = new ConfigRequest(),
                DeviceIDs = new List<uint> { 123456 },
            };
            Assert.IsTrue(restored.CanHandle(request));
            // HandleClientRequest takes a ClientRequestBase by ref, so a base-typed variable is
            // passed, and the response is read from the original request object.
            ClientRequestBase r = request;
            restored.HandleClientRequest(ref r);

            Assert.AreEqual(EventType.DeviceLastKnownConfResponse, request.ResponseEvent);
            ConfigurationItem item = request.Response.ConfigList[ConfigID.phoneEmergency];
            Assert.AreEqual("+4917099999", item.ConfigValue);
            // The value restored from the file comes back marked Acknowledged.
            Assert.AreEqual(ConfigStatus.Acknowledged, item.State);
        }
    }
}
