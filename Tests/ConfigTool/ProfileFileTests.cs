/*
 * Writes and reads the configuration tool's XML profile files inside the temporary data folder
 * from DataFolderFixture. It checks round trips for area and xpert profiles. It loads the command
 * description files copied from the test's Data folder into property grid rows, which write
 * through to the shared set. It also runs the rebuilder that turns a single IP profile store into
 * one file per profile.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigToolGUI;
using ConfigToolGUI.ProfilesDescriptions;
using NUnit.Framework;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Tests.ConfigTool
{
    [TestFixture, Timeout(10000)]
    public class ProfileFileTests : DataFolderFixture
    {
        [Test]
        public void ProfilesWrittenToTheDataFolderReadBackEqual()
        {
            var area = new SingleAreaProfile { profileName = "Depot", areas = { new AreaDescription("Gate", 1, "11586828", "48033191", 100, 200) } };
            // File names are given relative to DataPrefix, where the files are written.
            XMLDescriptionHandler.SetDataToXml(area, "conf_are_Depot.xml");
            // A list of xpert profiles is stored as one file under the RS232 store name.
            var xpert = new List<SingleXpertProfile> { new SingleXpertProfile { profileName = "RS", xpertSettings = { new XpertDescription { key = ConfigID.RS232TransConfigBaudRate, value = "9600" } } } };
            XMLDescriptionHandler.SetDataToXml(xpert, XMLDescriptionHandler.Rs232XpertProfilesName);

            var readArea = XMLDescriptionHandler.GetDataFromXml<SingleAreaProfile>("conf_are_Depot.xml");
            Assert.AreEqual("Depot", readArea.profileName);
            // The area read back must equal the one written, by AreaDescription's own equality.
            Assert.AreEqual(area.areas[0], readArea.areas.Single());
            var readXpert = XMLDescriptionHandler.GetDataFromXml<List<SingleXpertProfile>>(XMLDescriptionHandler.Rs232XpertProfilesName).Single();
            Assert.AreEqual(ConfigID.RS232TransConfigBaudRate, readXpert.xpertSettings.Single().key);
            Assert.AreEqual("9600", readXpert.xpertSettings.Single().value);
        }

        [Test]
        public void ShippedCommandDescriptionsFillThePropertyGrids()
        {
            foreach (var name in new[] { XMLDescriptionHandler.XMLXConfigDescriptionFileName, "RS232CommandDescription.xml" })
            {
                // The shipped description files are copied into the data folder, where
                // ReadAllCommandDescription reads them.
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Data", name), DataPrefix + name);
            }
            var handler = new XMLDescriptionHandler();
            handler.ReadAllCommandDescription();

            var rs232 = singleCIDDescription.FromDescriptions(handler.GetWholeRs232Description());
            // Every property built from the RS232 descriptions must carry a Cid that names a
            // defined ConfigID value.
            Assert.IsTrue(rs232.Cast<CustomProperty>().All(p => System.Enum.IsDefined(typeof(ConfigID), p.Cid)));
            Assert.Greater(handler.GetWholeXpertDescription().Count, 0);

            // Copies share the properties, so a value set through a grid row reaches the set.
            var grid = rs232.getCopy();
            var row = (CustomPropertyDescriptor)((System.ComponentModel.ICustomTypeDescriptor)grid).GetProperties()[0];
            // Null is passed as the component, and the value still reaches the shared property.
            row.SetValue(null, "19200");
            Assert.AreEqual("19200", rs232.Cast<CustomProperty>().First().Value);
        }

        [Test]
        public void RebuilderSplitsAnOldStoreIntoOneFilePerProfileOnce()
        {
            var old = new List<IPDescription>
            {
                new IPDescription { profileName = "Office", IPAddress = "localhost", port = 5000 },
                new IPDescription { profileName = "Factory", IPAddress = "localhost", port = 5001, isPredefined = true }
            };
            // The old store is a single list file under IpProfilesFileName.
            XMLDescriptionHandler.SetDataToXml(old, XMLDescriptionHandler.IpProfilesFileName);

            // The rebuilder runs twice to show that the split happens once: the second run must
            // add no more files.
            new ConfigurationFilesRebuilder().Run();
            new ConfigurationFilesRebuilder().Run();

            var folder = Path.GetDirectoryName(DataPrefix + "x");
            // Each profile gets its own file whose name starts with conf_ip__, two in all.
            var files = Directory.GetFiles(folder).Where(f => f.StartsWith(DataPrefix + "conf_ip__")).ToList();
            Assert.AreEqual(2, files.Count);
            // Sorting by port puts Office (5000) before Factory (5001).
            var profiles = files.Select(f => XMLDescriptionHandler.GetDataFromXml<IPDescription>(f.Substring(DataPrefix.Length))).OrderBy(p => p.port).ToList();
            Assert.AreEqual(new[] { "Office", "Factory" }, profiles.Select(p => p.profileName).ToArray());
            Assert.IsTrue(profiles[1].isPredefined);
            // The old store is renamed with a leading underscore rather than left under its old
            // name.
            Assert.IsFalse(File.Exists(DataPrefix + XMLDescriptionHandler.IpProfilesFileName));
            Assert.IsTrue(File.Exists(DataPrefix + "_" + XMLDescriptionHandler.IpProfilesFileName));
        }
    }
}
