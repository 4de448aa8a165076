/*
 * Validate on an incomplete request throws InvalidRequestException with a typed error and also
 * switches the request's ResponseEvent to an error event. A device add with a label but no
 * identifier gives InvalidParameters and DeviceReqError. A database read naming a table but no
 * response type gives OtherError and RequestError.
 */
using NUnit.Framework;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class RequestErrorTests
    {
        [Test]
        public void InvalidRequestsAnswerWithTheErrorTwinOfTheirEvent()
        {
            var add = new DBRequestDevice(DeviceAction.Add) { UpdatedDeviceData = new CommunicationDevice { Label = "Truck" } };
            var noIdentifier = Assert.Throws<InvalidRequestException>(() => add.Validate());
            Assert.AreEqual(RequestErrorType.InvalidParameters, noIdentifier.ErrorType);
            Assert.AreEqual(EventType.DeviceReqError, add.ResponseEvent);

            var read = new UniversalDatabaseRequest { RequestedDevice = 7 };
            read.FilterOption.TableName = "Maintenance";
            var noResponseType = Assert.Throws<InvalidRequestException>(() => read.Validate());
            Assert.AreEqual(RequestErrorType.OtherError, noResponseType.ErrorType);
            Assert.AreEqual(EventType.RequestError, read.ResponseEvent);
        }
    }
}
