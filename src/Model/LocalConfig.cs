/*
 * Holds the host's identity and mode, read from the process command line when Instance is first
 * used, plus the install folder from the machine registry. SettingRegreditCfg and the pipe server
 * build their names from HostKey, so they depend on this parse. StateFile writes these configs as
 * JSON to a temp folder and fills existing instances back from it, so another process can resume
 * with the same values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ZwUpdateHost.Model
{
    public class LocalConfig
    {
        /// <summary>
        /// Mode values are matched by name, ignoring case. An unknown or missing /mode leaves None,
        /// the enum's default.
        /// </summary>
        public enum ModeType
        {
            None,
            Auto,
            Hand,
            Install,
            Restart,
            Config
        }

        public static LocalConfig Instance { get; } = new LocalConfig();

        private LocalConfig()
        {
            // The exe path comes first in these args and is skipped unless it begins with a slash.
            ParseCommandLine(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Mode stays out of the JSON, so a restarted host keeps the mode from its own command line
        /// rather than the saved one.
        /// </summary>
        [JsonIgnore]
        public ModeType Mode { get; set; }
        public string Company { get; set; }
        public string Product { get; set; }
        public string Language { get; set; }
        public string Year { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public string PlugIn { get; set; }
        public string XmlSourceUrl { get; set; }
        public string CadStartPar { get; set; }
        /// <summary>
        /// This is the folder this host runs from until GetZaldelixConfig finds a registry
        /// location.
        /// </summary>
        public string InstallationDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        public bool IsNewSelf { get; set; }
        public bool IsRestart => Mode == ModeType.Restart;
        public bool IsInstall => Mode == ModeType.Install;

        /// <summary>
        /// The name that tells this host's settings and pipe apart: PlugIn, or Year without one.
        /// </summary>
        public string HostKey => string.IsNullOrEmpty(PlugIn) ? Year : PlugIn;

        public void ParseCommandLine(string[] args)
        {
            // The i + 1 bound drops a trailing switch that has no value. Each switch consumes the
            // next arg, so /PlugIn Tools /Mode restart sets PlugIn to Tools and Mode to Restart,
            // and an unknown switch still skips its value.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (!args[i].StartsWith("/"))
                {
                    continue;
                }
                string name = args[i].Substring(1).ToLowerInvariant();
                string value = args[++i];
                switch (name)
                {
                    case "company": Company = value; break;
                    case "product": Product = value; break;
                    case "language": Language = value; break;
                    case "year": Year = value; break;
                    case "platform": Platform = value; break;
                    case "version": Version = value; break;
                    case "plugin": PlugIn = value; break;
                    case "xmlsourceurl": XmlSourceUrl = value; break;
                    case "cadstartpar": CadStartPar = value; break;
                    // Only the exact string 1 sets it; anything else clears it.
                    case "newself": IsNewSelf = value == "1"; break;
                    case "mode":
                        Mode = Enum.GetValues(typeof(ModeType)).Cast<ModeType>()
                            .FirstOrDefault(m => m.ToString().Equals(value, StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }
        }

        public string GetFileVersion(string path)
        {
            return FileVersionInfo.GetVersionInfo(path).FileVersion;
        }

        public void GetZaldelixConfig()
        {
            // A missing key, or a Location that is not a non-empty string, leaves
            // InstallationDirectory as it was.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Company + @"\" + Product + @"\" + Year))
            {
                if (key?.GetValue("Location") is string location && location.Length != 0)
                {
                    InstallationDirectory = location;
                }
            }
        }

        public void Serialize()
        {
            StateFile.Save(this, "LocalConfig.json");
        }

        public bool Deserialize()
        {
            return StateFile.Load(this, "LocalConfig.json");
        }
    }

    /// <summary>
    /// The configs that a restarted host reads back, as JSON in &lt;temp&gt;/ZwUpdHost.
    /// </summary>
    internal static class StateFile
    {
        public static string Folder => Path.Combine(Path.GetTempPath(), "ZwUpdHost");

        public static void Save(object config, string name)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name), JsonConvert.SerializeObject(config));
        }

        public static bool Load(object config, string name)
        {
            try
            {
                // Replace makes collections such as UpdataInfoDictionary be swapped for the file's
                // rather than appended to. A missing or unreadable file is logged and returns
                // false.
                JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(Folder, name)), config,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("load " + name + " exception: " + e.Message);
                return false;
            }
        }
    }
}
