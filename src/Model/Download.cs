/*
 * Fetches the update XML as UTF-8 text, streams a package to disk while reporting percent done,
 * and posts the usage record. SendUpdateInfo turns any failure into a logged false, while the
 * other two let exceptions reach their callers.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZwUpdateHost.Model
{
    public static class Download
    {
        public static string DownloadString(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Saves url to path, reporting the percent done when the server gives the length.
        /// </summary>
        public static void DownloadFile(string url, string path, Action<int> progress)
        {
            var request = WebRequest.Create(url);
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(path))
            {
                // ContentLength is -1 when the server sends no length, and then no progress is
                // reported at all.
                long total = response.ContentLength, done = 0;
                byte[] buffer = new byte[81920];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    if (total > 0)
                    {
                        // done is a long, so done * 100 can't overflow. With total 200000, the
                        // first 81920-byte read reports 40.
                        progress?.Invoke((int)(done * 100 / total));
                    }
                }
            }
        }

        public static bool SendUpdateInfo(string url, string info)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.UploadString(url, "POST", info);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("send update info exception: " + e.Message);
                return false;
            }
        }
    }
}
