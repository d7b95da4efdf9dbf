/*
 * Tests how the update host parses its command line and checks for updates, run against a local
 * UpdateServer that serves an update XML. Each test first sets the shared LocalConfig with
 * UpdateServer.StartHost, then calls Service.Instance.CheckConnection. That call fills the shared
 * UpdateConfig singleton with the versions newer than the current one, and the tests read the
 * results from there. Other tests cover the registry-backed auto-check settings and the named pipe
 * that reports the last check result. Because the singletons carry state from one call to the
 * next, each step's expectations depend on the steps before it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Microsoft.Win32;
using Xunit;
using ZwUpdateHost.Model;

namespace ZwUpdHost.Tests
{
    public class CheckTests
    {
        /// <summary>
        /// The {0} placeholders take the server's base URL. Versions are listed newest first, and
        /// that file order is the key order the check test expects.
        /// </summary>
        private const string UpdateXml =
            "<Update DisplayVersion=\"2025 SP3\" UpLoadInfoUrl=\"{0}upload\">" +
            "<Version Number=\"25.0.3.0\" Url=\"{0}Update_25.0.3.zip\" Md5=\"aa\" Setup=\"setup.exe\" Param=\"/quiet\">^\\U+2022 third fix</Version>" +
            "<Version Number=\"25.0.2.0\" Url=\"{0}Update_25.0.2.zip\" Md5=\"bb\" Setup=\"setup.exe\" Param=\"/quiet\">^\\U+2022 second fix</Version>" +
            "<Version Number=\"25.0.1.0\" Url=\"{0}Update_25.0.1.zip\" Md5=\"cc\" Setup=\"setup.exe\" Param=\"/quiet\">first</Version>" +
            "</Update>";

        private static UpdateServer ServeUpdateXml()
        {
            var server = new UpdateServer();
            server.Files["/update.xml"] = Encoding.UTF8.GetBytes(string.Format(UpdateXml, server.Url));
            // Truncated XML, so parsing it fails; the test expects that to be reported as
            // ServerNotFound, the same as a 404.
            server.Files["/broken.xml"] = Encoding.UTF8.GetBytes("<Update><Version");
            return server;
        }

        [Fact]
        public void CommandLineTakesNamedValuesCaseInsensitively()
        {
            var config = LocalConfig.Instance;
            // Switch names and the "AUTO" value match regardless of case, and "stray" is expected
            // to be skipped because it follows a value rather than a switch. "/newSelf" "1" is
            // expected to set IsNewSelf.
            config.ParseCommandLine(new[] { "ZwUpdHost.exe", "/COMPANY", "C", "stray", "/product", "P", "/Mode", "AUTO",
                "/newSelf", "1", "/cadStartPar", "-p profile" });
            Assert.Equal("C", config.Company);
            Assert.Equal("P", config.Product);
            Assert.Equal(LocalConfig.ModeType.Auto, config.Mode);
            Assert.True(config.IsNewSelf);
            Assert.Equal("-p profile", config.CadStartPar);

            // A mode value that matches no ModeType gives None.
            config.ParseCommandLine(new[] { "/mode", "sometimes" });
            Assert.Equal(LocalConfig.ModeType.None, config.Mode);
        }

        [Fact]
        public void CheckFindsTheNewerVersionsInFileOrder()
        {
            using (var server = ServeUpdateXml())
            {
                UpdateServer.StartHost(server.Url + "update.xml", "25.0.1.0", "CheckTest");
                Assert.Equal(Service.CheckState.HasUpdate, Service.Instance.CheckConnection());
                var config = UpdateConfig.Instance;
                Assert.Equal(new[] { "25.0.3.0", "25.0.2.0" }, config.UpdataInfoDictionary.Keys);
                var newest = config.UpdataInfoDictionary["25.0.3.0"];
                // The version element's text is expected exactly as written in the XML.
                Assert.Equal("^\\U+2022 third fix", newest.Content);
                // The download target is the URL's file name under the system temp folder's
                // ZwUpdHost subfolder.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "ZwUpdHost", "Update_25.0.3.zip"), newest.DestinationPath);
                Assert.Equal("2025 SP3", config.DisplayVersion);
                Assert.Equal(server.Url + "upload", config.UpLoadInfoUrl);
                Assert.True(Service.Instance.UpdateConfigInited);

                // A current version that doesn't parse counts as 0.0.
                UpdateServer.StartHost(server.Url + "update.xml", "unknown", "CheckTest");
                Service.Instance.CheckConnection();
                Assert.Equal(3, config.UpdataInfoDictionary.Count);
            }
        }

        [Fact]
        public void CheckTellsNoUpdateBusyServerAndNetworkError()
        {
            using (var server = ServeUpdateXml())
            {
                // Already on the newest version: the dictionary filled by the earlier check is
                // expected to be emptied.
                UpdateServer.StartHost(server.Url + "update.xml", "25.0.3.0", "CheckTest");
                Assert.Equal(Service.CheckState.NoUpdate, Service.Instance.CheckConnection());
                Assert.Empty(UpdateConfig.Instance.UpdataInfoDictionary);

                // A 404 from a running server counts as ServerNotFound, while no listener at all
                // (below) counts as InternetError.
                UpdateServer.StartHost(server.Url + "missing.xml", "25.0.3.0", "CheckTest");
                Assert.Equal(Service.CheckState.ServerNotFound, Service.Instance.CheckConnection());

                UpdateServer.StartHost(server.Url + "broken.xml", "25.0.3.0", "CheckTest");
                Assert.Equal(Service.CheckState.ServerNotFound, Service.Instance.CheckConnection());
            }
            // FreePort returns a port that nothing listens on, so the connection itself fails.
            UpdateServer.StartHost("http://127.0.0.1:" + UpdateServer.FreePort() + "/update.xml", "25.0.3.0", "CheckTest");
            Assert.Equal(Service.CheckState.InternetError, Service.Instance.CheckConnection());
        }

        [Fact]
        public void AutoChecksFollowTheSavedSettings()
        {
            // The "year" value picks the registry subkey, so this test's settings stay apart from
            // the others.
            UpdateServer.StartHost("", "25.0.1.0", "AutoTest");
            // Removing the subkey makes the load below fall back to its defaults; passing false
            // stops the call from throwing when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ZwUpdHost\AutoTest", false);
            var settings = SettingRegreditCfg.Instance;
            var service = Service.Instance;
            UpdateConfig.Instance.DisplayVersion = "2025 SP3";

            settings.LoadSettingRegreditCfg();
            Assert.True(service.CheckAutoUpdate());
            Assert.True(service.CheckLazyUpdate());
            Assert.False(service.CheckIgnoreVersion());

            // Save one set of values, then overwrite them in memory with the opposite ones, so the
            // asserts after the reload can only pass if the saved values come back.
            settings.AutoUpdate = false;
            // A postponement that ends tomorrow makes CheckLazyUpdate false.
            settings.LazyUpdateTime = DateTime.Now.AddDays(1);
            // Matching UpdateConfig.DisplayVersion makes CheckIgnoreVersion true.
            settings.IgnoreVersion = "2025 SP3";
            settings.SaveSettingRegreditCfg();
            settings.AutoUpdate = true;
            settings.LazyUpdateTime = DateTime.MinValue;
            settings.IgnoreVersion = null;
            settings.LoadSettingRegreditCfg();
            Assert.False(service.CheckAutoUpdate());
            Assert.False(service.CheckLazyUpdate());
            Assert.True(service.CheckIgnoreVersion());
        }

        [Fact]
        public void PipeAnswersTheLastCheckResult()
        {
            // Checking against a port with no listener leaves InternetError as the last result.
            UpdateServer.StartHost("http://127.0.0.1:" + UpdateServer.FreePort() + "/update.xml", "25.0.1.0", "PipeTest");
            Service.Instance.CheckConnection();
            // Reading Instance is expected to start the pipe server.
            Assert.NotNull(ServerPipeManager.Instance);
            // The pipe name is "ZwUpdHost_" plus the year given to StartHost.
            using (var client = new NamedPipeClientStream(".", "ZwUpdHost_PipeTest", PipeDirection.In))
            {
                client.Connect(5000);
                // The server writes the name of the CheckState enum value as one line.
                Assert.Equal("InternetError", new StreamReader(client).ReadLine());
            }
        }
    }
}
