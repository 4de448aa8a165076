/*
 * Checks that a ConfigurationItem created in the Sent state keeps its command id in a deep copy
 * and, with no acknowledgement, reaches TimeOuted by itself.
 */
using System.Threading;
using NUnit.Framework;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.DeviceConfig;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class ConfigurationItemTests
    {
        [Test, Timeout(15000)]
        public void SentStd3xItemWithoutAcknowledgementTimesOutAndCopiesKeepTheirId()
        {
            var item = new ConfigurationItem(Std3xCommandsId.APN, "internet", ConfigStatus.Sent);

            Assert.AreEqual(Std3xCommandsId.APN, item.DeepCopy().Std3XCid);
            // Nothing is called during the six-second sleep, so the change of State comes from the
            // item's own time-out.
            Thread.Sleep(6000);
            Assert.AreEqual(ConfigStatus.TimeOuted, item.State);
        }
    }
}
