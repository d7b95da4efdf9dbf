/*
 * Turns the server's update XML into a dictionary of newer versions keyed by version number, plus
 * the display version and upload URL. The dictionary can also be stored as JSON in the user's
 * registry, where GetInstallInfo reads it back and clearAutoInstallReg removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ZwUpdateHost.Model
{
    public class UpdataInfo
    {
        public string Url { get; set; }
        public string Md5 { get; set; }
        public string Setup { get; set; }
        public string Param { get; set; }
        public string Content { get; set; }
        public string DestinationPath { get; set; }
    }

    /// <summary>
    /// The server's update XML: every version newer than the local one, newest first.
    /// </summary>
    public class UpdateConfig
    {
        public static UpdateConfig Instance { get; } = new UpdateConfig();

        public Dictionary<string, UpdataInfo> UpdataInfoDictionary { get; set; } = new Dictionary<string, UpdataInfo>();
        public string DisplayVersion { get; set; } = string.Empty;
        public string UpLoadInfoUrl { get; set; } = string.Empty;

        public void LoadXml(string xml)
        {
            var update = XElement.Parse(xml);
            Version current;
            if (!Version.TryParse(LocalConfig.Instance.Version, out current))
            {
                // An unparsable local version counts as 0.0, so every listed version is kept.
                current = new Version(0, 0);
            }
            var dictionary = new Dictionary<string, UpdataInfo>();
            foreach (var element in update.Elements("Version"))
            {
                string number = (string)element.Attribute("Number");
                // For local version 2.1, entries 2.0 and 2.1 are skipped and 2.2 is kept. An
                // unparsable Number, or a number seen twice, throws out of the loop.
                if (Version.Parse(number) <= current)
                {
                    continue;
                }
                string url = (string)element.Attribute("Url");
                dictionary.Add(number, new UpdataInfo
                {
                    Url = url,
                    Md5 = (string)element.Attribute("Md5"),
                    Setup = (string)element.Attribute("Setup"),
                    Param = (string)element.Attribute("Param"),
                    Content = element.Value,
                    DestinationPath = Path.Combine(StateFile.Folder, Path.GetFileName(new Uri(url).AbsolutePath))
                });
            }
            // Fields are replaced only after the whole loop, so a throw leaves the previous values
            // in place.
            UpdataInfoDictionary = dictionary;
            DisplayVersion = (string)update.Attribute("DisplayVersion") ?? string.Empty;
            UpLoadInfoUrl = (string)update.Attribute("UpLoadInfoUrl") ?? string.Empty;
        }

        public void setAutoInstallReg()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(SettingRegreditCfg.KeyPath))
            {
                key.SetValue("AutoInstall", JsonConvert.SerializeObject(UpdataInfoDictionary));
            }
        }

        public bool GetInstallInfo()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(SettingRegreditCfg.KeyPath))
            {
                string json = key?.GetValue("AutoInstall") as string;
                UpdataInfoDictionary = string.IsNullOrEmpty(json) ? new Dictionary<string, UpdataInfo>()
                    : JsonConvert.DeserializeObject<Dictionary<string, UpdataInfo>>(json);
            }
            // Returns true only when a stored entry exists and its first package file is still on
            // disk.
            return UpdataInfoDictionary.Count != 0 && File.Exists(UpdataInfoDictionary.First().Value.DestinationPath);
        }

        public void clearAutoInstallReg()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(SettingRegreditCfg.KeyPath, true))
            {
                // The false argument means a missing value is not an error, and a missing key
                // skips the call.
                key?.DeleteValue("AutoInstall", false);
            }
        }

        public void Serialize()
        {
            StateFile.Save(this, "UpdateConfig.json");
        }

        public bool Deserialize()
        {
            return StateFile.Load(this, "UpdateConfig.json");
        }
    }
}
