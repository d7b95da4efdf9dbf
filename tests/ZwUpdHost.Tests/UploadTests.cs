/*
 * Tests the usage-report path. One test decrypts UploadInfo.Encrypt's output with a separately
 * built AES decryptor and expects to get back the record's JSON. The other posts a body with
 * Download.SendUpdateInfo to an UpdateServer and checks the result for a good URL, a port with no
 * listener, and an empty URL.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using ZwUpdateHost.Model;

namespace ZwUpdHost.Tests
{
    public class UploadTests
    {
        [Fact]
        public void EncryptedRecordDecryptsToItsJson()
        {
            string json = new UploadInfo { company = "C", product = "P", mode = "Hand", date = DateTime.Now }.ToJson();
            // Encrypt returns Base64 text, which is decoded here to get the raw cipher bytes.
            byte[] cipher = Convert.FromBase64String(UploadInfo.Encrypt(json, "password", "salt of the test"));
            using (var keys = new Rfc2898DeriveBytes("password", Encoding.UTF8.GetBytes("salt of the test")))
            using (var aes = Aes.Create())
            {
                // The key is the first 32 derived bytes and the IV the next 16, taken in that
                // order from the same stream; Encrypt must derive them the same way for the round
                // trip to match.
                aes.Key = keys.GetBytes(32);
                aes.IV = keys.GetBytes(16);
                using (var reader = new StreamReader(new CryptoStream(new MemoryStream(cipher), aes.CreateDecryptor(), CryptoStreamMode.Read)))
                {
                    Assert.Equal(json, reader.ReadToEnd());
                }
            }
            // Field names are expected in the JSON exactly as declared, in lowercase.
            Assert.Contains("\"company\":\"C\"", json);
        }

        [Fact]
        public void SendUpdateInfoPostsTheBody()
        {
            using (var server = new UpdateServer())
            {
                // An empty entry makes the server answer the POST with 200 and no body.
                server.Files["/upload"] = new byte[0];
                Assert.True(Download.SendUpdateInfo(server.Url + "upload", "encrypted"));
                Assert.Equal("encrypted", server.LastBody);
            }
            Assert.False(Download.SendUpdateInfo("http://127.0.0.1:" + UpdateServer.FreePort() + "/upload", "encrypted"));
            // An empty URL is expected to return false rather than throw.
            Assert.False(Download.SendUpdateInfo("", "encrypted"));
        }
    }
}
