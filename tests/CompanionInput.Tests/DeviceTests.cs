using System;
using System.IO;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// Tests that set the app folder (XDG_DATA_HOME) or drive the app on the device belong to
    /// this collection, which runs alone.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// What each device test starts from: the app folder (LocalApplicationData) pointed at an
    /// empty temporary folder, the home screen's statics cleared, and the settings of the FTP and
    /// SFTP servers that .ci/servers starts.
    /// </summary>
    public abstract class DeviceTests : IDisposable
    {
        protected static readonly string ServersDir = Setting("COMPANION_SERVERS_DIR", "/tmp/companion-servers");
        protected static readonly string FtpUser = Setting("COMPANION_FTP_USER", "surveyftp");
        protected static readonly string FtpPass = Setting("COMPANION_FTP_PASS", "ftp-secret");
        protected static readonly string SftpUser = Setting("COMPANION_SFTP_USER", "surveysftp");
        protected static readonly string SftpPass = Setting("COMPANION_SFTP_PASS", "sftp-secret");

        protected readonly string appFolder;
        private readonly string oldDataHome;

        protected DeviceTests()
        {
            oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            appFolder = Path.Combine(Path.GetTempPath(), "companion-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appFolder);
            GlobalHome.firsttime = false;
            GlobalHome.accountXMLString = null;
            GlobalHome.busy = false;
            GlobalHome.listPurpose = ListPurpose.None;
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            Directory.Delete(appFolder, true);
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
