using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using ZwUpdateHost.Model;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// Finds processes by a case-insensitive substring of their image path, and kills processes by
    /// PID.
    /// </summary>
    public class ProcessFinder
    {
        [Flags]
        private enum ProcessAccessFlags : uint
        {
            PROCESS_QUERY_INFORMATION = 0x00000400,
            PROCESS_VM_READ = 0x00000010,
        }

        // Import the EnumProcesses function from psapi.dll
        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool EnumProcesses([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] int[] lpidProcess,
                                                 int cb,
                                                 out int lpcbNeeded);

        // Import the OpenProcess function from kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern System.IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, int processId);

        // Import the GetProcessImageFileName function from psapi.dll
        [DllImport("psapi.dll", SetLastError = true)]
        private static extern int GetProcessImageFileName(System.IntPtr hProcess,
                                                          [Out] StringBuilder lpImageFileName,
                                                          [In][MarshalAs(UnmanagedType.U4)] int nSize);

        // Import the CloseHandle function from kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(System.IntPtr hObject);

        /// <summary>
        /// Finds processes by name and returns their PIDs along with a success flag.
        /// </summary>
        /// <param name="fileName">The name of the process to find.</param>
        /// <param name="cadProcessIds">If processes are found, contains their PIDs; otherwise, contains an empty list.</param>
        /// <returns>True if processes are found; otherwise, false.</returns>
        public static bool FindProcessByName(string fileName, out List<int> cadProcessIds)
        {
            cadProcessIds = new List<int>();

            // A null or empty name returns false with an empty, non-null list.
            if (string.IsNullOrEmpty(fileName))
                return false;

            string targetFileNameLower = fileName.ToLowerInvariant();

            // Buffer to store PIDs
            int[] procIds = new int[1024];
            int bytesReturned;
            // The buffer holds 1024 PIDs, and EnumProcesses reports only the bytes written, so
            // PIDs past the first 1024 are never examined. A failed call throws Win32Exception
            // rather than returning false.
            if (!EnumProcesses(procIds, procIds.Length * sizeof(int), out bytesReturned))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            // Converts bytes to a count, e.g. 800 bytes returned gives 200 PIDs.
            int procCount = bytesReturned / sizeof(int);

            bool processFound = false;

            for (int i = 0; i < procCount; i++)
            {
                int currentPID = procIds[i];

                // Flags: QUERY_INFORMATION | VM_READ
                System.IntPtr hProcess = OpenProcess(ProcessAccessFlags.PROCESS_QUERY_INFORMATION | ProcessAccessFlags.PROCESS_VM_READ, false, currentPID);
                // Processes that can't be opened with this access are skipped, not reported.
                if (hProcess == System.IntPtr.Zero)
                {
                    continue;
                }

                try
                {
                    // Allocate a buffer to store the process's executable path
                    StringBuilder sb = new StringBuilder(1024);

                    // Retrieve the process's image file name (full path)
                    int status = GetProcessImageFileName(hProcess, sb, sb.Capacity);

                    // Zero means the call failed, and that process is skipped. The path comes back
                    // in device form (\Device\HarddiskVolumeN\...), not with a drive letter, so
                    // match on a file name rather than a drive path.
                    if (status > 0)
                    {
                        string processPath = sb.ToString();

                        // Convert process path to lowercase for case-insensitive comparison
                        string processPathLower = processPath.ToLowerInvariant();

                        // Any path containing the name anywhere counts, and one name can yield
                        // several PIDs.
                        if (processPathLower.Contains(targetFileNameLower))
                        {
                            cadProcessIds.Add(currentPID);
                            processFound = true;
                        }
                    }
                }
                finally
                {
                    // Ensure the handle is closed even if an exception occurs
                    CloseHandle(hProcess);
                }
            }

            return processFound;
        }
        /// <summary>
        /// Terminates all processes associated with the provided PIDs.
        /// </summary>
        /// <param name="processIds">An enumerable collection of process IDs to terminate.</param>
        public static void TerminateProcesses(IEnumerable<int> processIds)
        {

            foreach (var pid in processIds)
            {
                try
                {
                    using (Process process = Process.GetProcessById(pid))
                    {
                        Logger.Log($"Terminating process: {process.ProcessName} (PID: {pid})");
                        process.Kill(); // Forcefully terminate

                        // A timeout is only logged, and the loop moves on to the next PID.
                        bool exited = process.WaitForExit(1000); // Wait up to 1 second for exit

                        if (!exited)
                        {
                            Logger.Log("TerminateProcesses Failure");
                        }
                    }


                }
                catch (System.Exception ex)
                {
                    Logger.Log("TerminateProcesses Exception:" + ex);

                    // Any exception, including a PID that has already exited, is logged, then the
                    // method pauses a second and goes on with the remaining PIDs.
                    System.Threading.Thread.Sleep(1000);

                    continue;
                }
            }
        }
    }
}
