/*
 * Loads the user's update preferences from the registry when Instance is first used and writes
 * them back on demand; the key path depends on LocalConfig.HostKey. The values can also go to a
 * temp JSON file and be filled back from it.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace ZwUpdateHost.Model
{
    /// <summary>
    /// The host's settings in HKCU\Software\ZwUpdHost\&lt;PlugIn, or Year&gt;.
    /// </summary>
    public class SettingRegreditCfg
    {
        public static SettingRegreditCfg Instance { get; } = new SettingRegreditCfg();

        private SettingRegreditCfg()
        {
            LoadSettingRegreditCfg();
        }

        internal static string KeyPath => @"Software\ZwUpdHost\" + LocalConfig.Instance.HostKey;

        public bool AutoUpdate { get; set; }
        public DateTime LazyUpdateTime { get; set; }
        public string IgnoreVersion { get; set; }

        public void LoadSettingRegreditCfg()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // A missing AutoUpdate value defaults to 1, so auto update is on until turned off.
                AutoUpdate = Convert.ToInt32(key?.GetValue("AutoUpdate") ?? 1) != 0;
                DateTime time;
                // Round-trip parsing matches the o format written by SaveSettingRegreditCfg. A
                // missing or bad value gives MinValue.
                LazyUpdateTime = DateTime.TryParse(key?.GetValue("LazyUpdateTime") as string, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out time) ? time : DateTime.MinValue;
                IgnoreVersion = key?.GetValue("IgnoreVersion") as string;
            }
        }

        public void SaveSettingRegreditCfg()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("AutoUpdate", AutoUpdate ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("LazyUpdateTime", LazyUpdateTime.ToString("o"));
                key.SetValue("IgnoreVersion", IgnoreVersion ?? string.Empty);
            }
        }

        public string GetZWCADLocation()
        {
            string location = LocalConfig.Instance.InstallationDirectory;
            // A trailing backslash is added once, so C:\App becomes C:\App\ and C:\App\ stays as
            // it is.
            return location.EndsWith("\\") ? location : location + "\\";
        }

        public void Serialize()
        {
            StateFile.Save(this, "SettingRegreditCfg.json");
        }

        public bool Deserialize()
        {
            return StateFile.Load(this, "SettingRegreditCfg.json");
        }
    }
}
