/*
 * Tests the install side of the host: downloading a package, checking its MD5, extracting it,
 * running setup, saving a pending install, and restoring state across a restart. MakePackage
 * builds a real zip with a stub ZwUpdHost.exe inside. SetPackage points UpdateConfig at a single
 * fake version, so the install and pending-install paths can run without a check. The install and
 * terminate tests start "sh", "chmod", "true" and "sleep", so they need Unix-style tools. Every
 * test shares the folder in the temp directory where the host downloads and extracts packages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using ZwUpdateHost.Model;

namespace ZwUpdHost.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// The folder the host is expected to download into; DestinationPath values built here must
        /// match it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "ZwUpdHost");

        /// <summary>
        /// A package as the server would have it, under name, and the host exe that it holds.
        /// </summary>
        private static byte[] MakePackage(string name)
        {
            // The zip is staged in a separate ZwUpdHostTests folder, so the host's own download
            // folder holds only what the host writes.
            string source = Path.Combine(Path.GetTempPath(), "ZwUpdHostTests", name);
            string zip = source + ".zip";
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "ZwUpdHost.exe"), "new host " + name);
            // ZipFile.CreateFromDirectory throws if the zip already exists, so a zip left by an
            // earlier run is removed first.
            File.Delete(zip);
            ZipFile.CreateFromDirectory(source, zip);
            return File.ReadAllBytes(zip);
        }

        private static UpdataInfo SetPackage(string name, string setup, string param)
        {
            var info = new UpdataInfo { DestinationPath = Path.Combine(Folder, name + ".zip"), Setup = setup, Param = param };
            UpdateConfig.Instance.UpdataInfoDictionary = new Dictionary<string, UpdataInfo> { { "26.0.0.0", info } };
            return info;
        }

        [Fact]
        public void DownloadChecksTheMd5AndExtractsThePackage()
        {
            byte[] package = MakePackage("Update_DownloadTest");
            string md5;
            using (var hash = MD5.Create())
            {
                // The MD5 is turned into lowercase hex without dashes; for example "A1-B2" becomes
                // "a1b2".
                md5 = BitConverter.ToString(hash.ComputeHash(package)).Replace("-", "").ToLowerInvariant();
            }
            // Deletes any earlier download so this run has to fetch the package from the server.
            File.Delete(Path.Combine(Folder, "Update_DownloadTest.zip"));
            using (var server = new UpdateServer())
            {
                server.Files["/update.xml"] = Encoding.UTF8.GetBytes(
                    "<Update DisplayVersion=\"2026\"><Version Number=\"26.0.0.0\" Url=\"" + server.Url +
                    "Update_DownloadTest.zip\" Md5=\"" + md5 + "\" Setup=\"setup.exe\" Param=\"\">fix</Version></Update>");
                server.Files["/Update_DownloadTest.zip"] = package;
                UpdateServer.StartHost(server.Url + "update.xml", "25.0.1.0", "DownloadTest");
                Assert.Equal(Service.CheckState.HasUpdate, Service.Instance.CheckConnection());

                var progress = new List<int>();
                // The progress callback records each percentage it receives, and the last one must
                // be 100.
                Assert.Equal(Service.DownloadState.DownloadSucceed, Service.Instance.DownLoadPackage(progress.Add));
                Assert.Equal(100, progress.Last());
                // Where MainWindow.InitWindow looks for the new host.
                string destination = UpdateConfig.Instance.UpdataInfoDictionary.First().Value.DestinationPath;
                // The extraction folder is the zip path without its extension; for example
                // .../ZwUpdHost/Update_DownloadTest.zip gives
                // .../ZwUpdHost/Update_DownloadTest/ZwUpdHost.exe.
                string newHost = Path.GetDirectoryName(destination) + "/" + Path.GetFileNameWithoutExtension(destination) + "/ZwUpdHost.exe";
                Assert.Equal("new host Update_DownloadTest", File.ReadAllText(newHost));

                Assert.Equal(Service.DownloadState.DownloadSucceed, Service.Instance.DownLoadSelf());
                // Exactly one request for the zip across both downloads, so DownLoadSelf is
                // expected to reuse the file already downloaded.
                Assert.Single(server.Requests, "/Update_DownloadTest.zip");

                // A checksum that no longer matches the downloaded file must give DownloadFailed;
                // a null progress callback is accepted.
                UpdateConfig.Instance.UpdataInfoDictionary.First().Value.Md5 = new string('0', 32);
                Assert.Equal(Service.DownloadState.DownloadFailed, Service.Instance.DownLoadPackage(null));
            }
        }

        [Fact]
        public void InstallRunsSetupInThePackageFolderAndReadsItsExitCode()
        {
            // The script exits with its first argument, so Param "0" means success and "3" means
            // failure. It sits in the folder named after the zip, where Install is expected to run
            // it.
            var info = SetPackage("InstallTest", "setup.sh", "0");
            string folder = Path.Combine(Folder, "InstallTest");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "setup.sh"), "#!/bin/sh\nexit $1\n");
            // The script must be marked executable before it can be started directly.
            Process.Start("chmod", "+x " + Path.Combine(folder, "setup.sh")).WaitForExit();

            Assert.True(Service.Instance.Install());
            info.Param = "3";
            Assert.False(Service.Instance.Install());
        }

        [Fact]
        public void TerminateGoesOnPastAProcessThatHasExited()
        {
            // "true" exits at once, so its id belongs to a process that is already gone, and
            // killing it fails.
            var exited = Process.Start("true");
            exited.WaitForExit();
            var running = Process.Start("sleep", "30");

            ZwUpdateHost.View.ProcessFinder.TerminateProcesses(new[] { exited.Id, running.Id });
            // The process after it must still be killed, well before its 30-second sleep ends.
            Assert.True(running.WaitForExit(5000));
        }

        [Fact]
        public void PendingInstallIsKeptUntilCleared()
        {
            // The year value keeps this test's registry record apart from the others.
            UpdateServer.StartHost("", "25.0.1.0", "PendingTest");
            var info = SetPackage("PendingTest", "setup.exe", "/quiet");
            Directory.CreateDirectory(Folder);
            // The package file has to exist; once it is deleted below, GetInstallInfo returns
            // false.
            File.WriteAllText(info.DestinationPath, "package");
            var config = UpdateConfig.Instance;
            config.setAutoInstallReg();

            // Clearing memory means GetInstallInfo can succeed only by reading back the saved
            // record.
            config.UpdataInfoDictionary.Clear();
            Assert.True(config.GetInstallInfo());
            Assert.Equal("/quiet", config.UpdataInfoDictionary["26.0.0.0"].Param);

            File.Delete(info.DestinationPath);
            Assert.False(config.GetInstallInfo());

            config.clearAutoInstallReg();
            Assert.False(config.GetInstallInfo());
            // Clearing the record also leaves the in-memory dictionary empty.
            Assert.Empty(config.UpdataInfoDictionary);
        }

        [Fact]
        public void RestartStateIsRestoredButModeIsNot()
        {
            var local = LocalConfig.Instance;
            // The state to save: company C, mode install, an ignored version and one pending
            // package.
            local.ParseCommandLine(new[] { "/company", "C", "/year", "RestartTest", "/mode", "install" });
            SettingRegreditCfg.Instance.IgnoreVersion = "2025 SP1";
            SetPackage("RestartTest", "setup.exe", "/quiet");
            local.Serialize();
            SettingRegreditCfg.Instance.Serialize();
            UpdateConfig.Instance.Serialize();

            // Changes every value before restoring; mode is set to restart because the next
            // asserts expect the mode from this parse, not the saved one.
            local.ParseCommandLine(new[] { "/company", "", "/mode", "restart" });
            SettingRegreditCfg.Instance.IgnoreVersion = null;
            UpdateConfig.Instance.UpdataInfoDictionary.Clear();
            Assert.True(local.Deserialize());
            Assert.True(SettingRegreditCfg.Instance.Deserialize());
            Assert.True(UpdateConfig.Instance.Deserialize());
            Assert.Equal("C", local.Company);
            Assert.Equal(LocalConfig.ModeType.Restart, local.Mode);
            Assert.Equal("2025 SP1", SettingRegreditCfg.Instance.IgnoreVersion);
            Assert.Equal("/quiet", UpdateConfig.Instance.UpdataInfoDictionary["26.0.0.0"].Param);

            // UpdateConfig keeps its state in this file in the download folder; without it,
            // Deserialize returns false.
            File.Delete(Path.Combine(Folder, "UpdateConfig.json"));
            Assert.False(UpdateConfig.Instance.Deserialize());
        }

        [Fact]
        public void DiskSpaceCheckComparesTheFreeSpace()
        {
            Assert.True(ZwPreInstallValidator.VerifyDiskSpaceBeforeInstall(Path.GetTempPath(), 1));
            // No volume has long.MaxValue bytes free, so this must fail.
            Assert.False(ZwPreInstallValidator.VerifyDiskSpaceBeforeInstall(Path.GetTempPath(), long.MaxValue));
        }
    }
}
