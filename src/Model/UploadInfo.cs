/*
 * Builds a usage record from LocalConfig once, when UploadInfoOperator.Instance is first used,
 * serializes it to JSON, and encrypts text with AES keyed from a password and salt. The public
 * lowercase fields become the JSON property names as written.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ZwUpdateHost.Model
{
    /// <summary>
    /// The usage record that is posted, encrypted, to the update XML's UpLoadInfoUrl.
    /// </summary>
    public class UploadInfo
    {
        public string company;
        public string product;
        public string version;
        public string language;
        public string platform;
        public string plugIn;
        public string mode;
        public DateTime date;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static string Encrypt(string text, string password, string salt)
        {
            using (var keys = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt)))
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                // Key and IV are the first 32 and the next 16 bytes of one derived stream. This
                // gives AES-256, and the same password and salt always give the same key and IV.
                aes.Key = keys.GetBytes(32);
                aes.IV = keys.GetBytes(16);
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text);
                        crypto.Write(data, 0, data.Length);
                    }
                    // The inner using must close first. Disposing the CryptoStream writes the
                    // final padded block, and only then does ToArray hold the whole ciphertext,
                    // returned as Base64.
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }

    public class UploadInfoOperator
    {
        public static UploadInfoOperator Instance { get; } = new UploadInfoOperator();

        private UploadInfoOperator()
        {
            var config = LocalConfig.Instance;
            UpLoadInfo = new UploadInfo
            {
                company = config.Company,
                product = config.Product,
                version = config.Version,
                language = config.Language,
                platform = config.Platform,
                plugIn = config.PlugIn,
                mode = config.Mode.ToString(),
                date = DateTime.Now
            };
        }

        public UploadInfo UpLoadInfo { get; private set; }

        /// <summary>
        /// Empty clears the record, once it is sent or too old; anything else keeps it for the next try.
        /// </summary>
        public void SetUpLoadInfo(string info)
        {
            if (string.IsNullOrEmpty(info))
            {
                UpLoadInfo = null;
            }
        }
    }
}
