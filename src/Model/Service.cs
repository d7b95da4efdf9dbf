/*
 * Drives the update steps over the shared UpdateConfig. CheckConnection fetches and loads the
 * server XML and records State. DownLoadPackage fetches, verifies and unzips the first listed
 * package into temp, and Install runs its setup from the unzipped folder. Both of those take the
 * same first entry, so the list must not change between them. The Check methods read the user's
 * settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace ZwUpdateHost.Model
{
    public class Service
    {
        public enum CheckState
        {
            HasUpdate,
            NoUpdate,
            ServerNotFound,
            InternetError,
            DownLoadError
        }

        public enum DownloadState
        {
            DownloadSucceed,
            DownloadFailed
        }

        public static Service Instance { get; } = new Service();

        /// <summary>
        /// This is set only after a load succeeds, so it stays true even if a later check fails.
        /// </summary>
        public bool UpdateConfigInited { get; private set; }

        /// <summary>
        /// The last result of CheckConnection, null before the first.
        /// </summary>
        public CheckState? State { get; private set; }

        public CheckState CheckConnection()
        {
            string xml = null;
            try
            {
                xml = Download.DownloadString(LocalConfig.Instance.XmlSourceUrl);
                UpdateConfig.Instance.LoadXml(xml);
                UpdateConfigInited = true;
                // Any entry means an update, since LoadXml keeps only versions newer than the
                // local one.
                State = UpdateConfig.Instance.UpdataInfoDictionary.Count != 0 ? CheckState.HasUpdate : CheckState.NoUpdate;
            }
            catch (Exception e)
            {
                Logger.Log("check connection exception: " + e.Message);
                // A host name that can't be resolved gives InternetError, while an HTTP 404 or a
                // timeout gives ServerNotFound.
                var status = (e as WebException)?.Status;
                // An answer that doesn't load counts as a busy server, as an error status does.
                State = xml != null || status == WebExceptionStatus.ProtocolError || status == WebExceptionStatus.Timeout
                    ? CheckState.ServerNotFound : CheckState.InternetError;
            }
            return State.Value;
        }

        public DownloadState DownLoadPackage(Action<int> progress)
        {
            try
            {
                // First throws on an empty list, which ends up as DownloadFailed.
                var info = UpdateConfig.Instance.UpdataInfoDictionary.First().Value;
                string folder = PackageFolder(info);
                // File.Exists goes first because CheckMd5 opens the file. A kept file with the
                // right hash skips the download.
                if (!File.Exists(info.DestinationPath) || !CheckMd5(info))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(info.DestinationPath));
                    Download.DownloadFile(info.Url, info.DestinationPath, progress);
                    if (!CheckMd5(info))
                    {
                        Logger.Log("md5 mismatch: " + info.Url);
                        return DownloadState.DownloadFailed;
                    }
                    // A newly downloaded package drops the old unzipped folder, so the extract
                    // below gets fresh files.
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                // A package that was there already keeps its folder: a host started from it holds its exe open.
                if (!Directory.Exists(folder))
                {
                    // The folder is the package path without its extension, so pkg.zip unzips into
                    // a pkg folder beside it.
                    ZipFile.ExtractToDirectory(info.DestinationPath, folder);
                }
                return DownloadState.DownloadSucceed;
            }
            catch (Exception e)
            {
                Logger.Log("download package exception: " + e.Message);
                return DownloadState.DownloadFailed;
            }
        }

        public DownloadState DownLoadSelf()
        {
            return DownLoadPackage(null);
        }

        public bool Install()
        {
            try
            {
                var info = UpdateConfig.Instance.UpdataInfoDictionary.First().Value;
                string folder = PackageFolder(info);
                // With UseShellExecute false, setup starts as a direct child of this process, with
                // its Param arguments or none.
                var startInfo = new ProcessStartInfo(Path.Combine(folder, info.Setup), info.Param ?? string.Empty)
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false
                };
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    Logger.Log("setup exit code: " + process.ExitCode);
                    // This waits for setup to finish, and only exit code 0 counts as success.
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Logger.Log("install exception: " + e.Message);
                return false;
            }
        }

        public bool CheckAutoUpdate()
        {
            return SettingRegreditCfg.Instance.AutoUpdate;
        }

        public bool CheckLazyUpdate()
        {
            // An unset or unreadable time loads as DateTime.MinValue, so this is true until Later
            // is used.
            return DateTime.Now >= SettingRegreditCfg.Instance.LazyUpdateTime;
        }

        public bool CheckIgnoreVersion()
        {
            string ignoreVersion = SettingRegreditCfg.Instance.IgnoreVersion;
            // An unset or empty IgnoreVersion never matches, not even an empty DisplayVersion.
            return !string.IsNullOrEmpty(ignoreVersion) && ignoreVersion == UpdateConfig.Instance.DisplayVersion;
        }

        private static string PackageFolder(UpdataInfo info)
        {
            return Path.Combine(Path.GetDirectoryName(info.DestinationPath), Path.GetFileNameWithoutExtension(info.DestinationPath));
        }

        private static bool CheckMd5(UpdataInfo info)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(info.DestinationPath))
            {
                // BitConverter gives uppercase pairs such as 0A-FF. Dropping the dashes gives
                // 0AFF, which is compared to Md5 ignoring case.
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                return hash.Equals(info.Md5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
