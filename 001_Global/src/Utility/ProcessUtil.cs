using System;
using System.Collections.Generic;

namespace Agilent.CYVOTOR.Explorer.Utility
{
    public class ProcessUtil
    {
        #region Public Static methods
        /// <summary>
        /// Windowed processes are asked to close; others are killed. Each wait gets up to
        /// maxWaitMS, so n processes can take n times that. Returns false when no process matched,
        /// and true only when all matching processes exited.
        /// </summary>
        public static bool KillProcessByName(string moduleName, int maxWaitMS)
        {
            System.Diagnostics.Process[] processlist = GetProcessByName(moduleName);
            bool exited = processlist.Length > 0;
            foreach (System.Diagnostics.Process theprocess in processlist)
            {
                IntPtr hwnd = theprocess.MainWindowHandle;
                if (hwnd.ToInt32() != 0)
                {
                    theprocess.CloseMainWindow();
                }
                else
                {
                    theprocess.Kill();
                }
                exited = theprocess.WaitForExit(maxWaitMS) && exited;
            }
            return exited;
        }

        /// <summary>
        /// The name is compared case-insensitively with the whole executable file name in the
        /// snapshot, so it must be written as that file name appears there.
        /// </summary>
        public static System.Diagnostics.Process[] GetProcessByName(string moduleName)
        {
            // Grab a snapshot of the processes currently executing
            IntPtr hSnapShot = IntPtr.Zero;						// Variable to hold the handle of the snapshot
            List<System.Diagnostics.Process> resultList = new List<System.Diagnostics.Process>();
            try
            {
                hSnapShot = NativeMethods.CreateToolhelp32Snapshot(NativeMethods.ToolHelpSnapshot.Process, 0);

                // Create an instance of the ProcessEntry32 structure
                NativeMethods.ProcessEntry32 processInfo = new NativeMethods.ProcessEntry32();

                // Set the structure's dwSize field to the size of the ProcessEntry32 type
                processInfo.dwSize = System.Runtime.InteropServices.Marshal.SizeOf(processInfo);

                string str = moduleName.ToLower();

                // Locate the first process in the snapshot
                if (NativeMethods.Process32First(hSnapShot, ref processInfo) != 0)
                {
                    // Cycle through this and all other processes in the snapshot
                    do
                    {
                        if (str == processInfo.szExeFile.ToLower())
                        {
                            System.Diagnostics.Process _process = System.Diagnostics.Process.GetProcessById(processInfo.th32ProcessID);
                            resultList.Add(_process);
                        }
                        // Process32Next needs dwSize set on the structure before each call.
                        processInfo.dwSize = System.Runtime.InteropServices.Marshal.SizeOf(processInfo);
                    }
                    while (NativeMethods.Process32Next(hSnapShot, ref processInfo) != 0);
                }
            }
            finally
            {
                // Free the snapshot
                NativeMethods.CloseToolhelp32Snapshot(hSnapShot);
            }

            return resultList.ToArray();
        }
        #endregion
    }
}
