using System;
using System.IO;
using NUnit.Framework;

namespace WelvoVia.Tests.ConfigTool
{
    /// <summary>
    /// Points the user's application data and home folders at a fresh temporary folder for each
    /// test, so the tool's profile and configuration files land there.
    /// </summary>
    public abstract class DataFolderFixture
    {
        private string _oldConfig, _oldHome;
        protected string Root;

        /// <summary>Where the tool keeps its data files, as it builds the path.</summary>
        protected static string DataPrefix
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ConfigTool\\"; }
        }

        [SetUp]
        public void UseTemporaryFolders()
        {
            Root = Path.Combine(Path.GetTempPath(), "ct" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "cfg"));
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            _oldHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "cfg"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Directory.CreateDirectory(Path.GetDirectoryName(DataPrefix + "x"));
        }

        [TearDown]
        public void RestoreFolders()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Directory.Delete(Root, true);
        }
    }
}
