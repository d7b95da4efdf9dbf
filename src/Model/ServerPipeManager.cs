/*
 * Runs a background thread, started when Instance is first used, that serves the last check result
 * over a named pipe to one client at a time. Each pass opens a new outbound pipe instance, waits
 * for a client, writes Service.Instance.State as text and disposes the instance before the next
 * pass.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ZwUpdateHost.Model
{
    /// <summary>
    /// Serves the pipe ZwUpdHost_&lt;PlugIn or Year&gt;: each client reads the last check result as one line.
    /// </summary>
    public class ServerPipeManager
    {
        public static ServerPipeManager Instance { get; } = new ServerPipeManager();

        private ServerPipeManager()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                // Any exception other than a client's IOException ends this loop for good after it
                // is logged.
                while (true)
                {
                    using (var pipe = new NamedPipeServerStream("ZwUpdHost_" + LocalConfig.Instance.HostKey, PipeDirection.Out))
                    {
                        pipe.WaitForConnection();
                        try
                        {
                            using (var writer = new StreamWriter(pipe))
                            {
                                writer.WriteLine(Service.Instance.State?.ToString() ?? string.Empty);
                            }
                        }
                        catch (IOException)
                        {
                            // 客户端已断开，等待下一个
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("pipe server exception: " + e.Message);
            }
        }
    }
}
