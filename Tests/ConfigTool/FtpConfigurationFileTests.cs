/*
 * Checks the FTP configuration file generator's view model. It builds a file name from the
 * selected prefix, an optional name, digit groups and a hash of the preview text. Files go into
 * the temporary data folder set up by DataFolderFixture, and a file saved by one view model is
 * listed and loaded by a fresh one.
 */
using System.Linq;
using ConfigToolGUI.Tabs;
using NUnit.Framework;

namespace WelvoVia.Tests.ConfigTool
{
    [TestFixture, Timeout(10000)]
    public class FtpConfigurationFileTests : DataFolderFixture
    {
        /// <summary>
        /// Filename stays empty until both a hash strategy and a prefix are chosen, so the helper
        /// sets one of each.
        /// </summary>
        private static FtpFileConfGenViewModel NewViewModel()
        {
            var viewModel = new FtpFileConfGenViewModel();
            viewModel.HashStrategies.Add(new Crc16HashStrategy());
            viewModel.CurrentHashStrategy = viewModel.HashStrategies[0];
            viewModel.Prefixes.Add(new DevicesFileNameConfigurationPrefix { Name = "AVL", Value = "AVL_" });
            viewModel.SelectedPrefix = viewModel.Prefixes[0];
            return viewModel;
        }

        [Test]
        public void SavedFileIsNamedByItsContentsHashAndLoadsBack()
        {
            var viewModel = NewViewModel();
            viewModel.OptionalName = "truck";
            viewModel.PreviewMessages = "123456789";
            // The name is made of the prefix, the optional name, eight digits and four digits,
            // then the CRC16 of the preview text, which is BB3D for 123456789.
            StringAssert.IsMatch(@"^AVL_truck_\d{8}_\d{4}_CRC16=BB3D\.txt$", viewModel.Filename);

            viewModel.SaveFile();
            var saved = viewModel.Filename;
            // Editing the preview changes the hash and therefore the name, while the saved file
            // keeps its old name.
            viewModel.PreviewMessages = "CONFIG=1\n";
            Assert.AreNotEqual(saved, viewModel.Filename);

            // The saved file appears last among the available files.
            Assert.AreEqual(saved, viewModel.AvailableFilesNames.Last());
            var reopened = NewViewModel();
            reopened.SelectedFile = saved;
            reopened.LoadFile();
            Assert.AreEqual("123456789", reopened.PreviewMessages);
            StringAssert.EndsWith("_CRC16=BB3D.txt", reopened.Filename);
        }

        [Test]
        public void NoFileNameWithoutPrefixOrHashStrategy()
        {
            // Without a prefix the name stays empty, even after a hash strategy is set.
            var viewModel = new FtpFileConfGenViewModel { PreviewMessages = "x" };
            Assert.AreEqual(string.Empty, viewModel.Filename);
            viewModel.CurrentHashStrategy = new SizeHashStrategy();
            Assert.AreEqual(string.Empty, viewModel.Filename);
        }
    }
}
