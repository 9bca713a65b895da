/*
 * Asks the Restart Manager which processes hold the given files, then kills each one and logs each
 * kill or failure. A session is started, the files are registered, and the list is read in two
 * calls: the first for its size, the second to fill an array. Failing to start, register or fill
 * logs a line and returns. Any other result of the first call returns without a log line. Once the
 * session has started, the finally block ends it on every path.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace yuc
{
    /// <summary>
    /// Finds the processes that hold files open through Windows' Restart Manager and ends them, so
    /// that the files can be deleted.
    /// </summary>
    static class InUseDetection
    {
        /// <summary>
        /// Result RmGetList gives when the array passed is too small; on the first call it means at
        /// least one process holds the files.
        /// </summary>
        private const int ErrorMoreData = 234;

        /// <summary>
        /// Layout must match the native struct, since arrays of it are passed by value; a process
        /// ID with its start time names one process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// The fixed string sizes become inline character arrays, so field order and sizes must
        /// stay as they are for the filled array to line up.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
                                                      uint nApplications, RM_UNIQUE_PROCESS[] rgApplications,
                                                      uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
                                            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        public static void GetProcessesUsingFiles(string[] filePaths)
        {
            uint session;
            // The buffer receives the session key; a nonzero result means no session exists, so
            // there is nothing to end.
            if (RmStartSession(out session, 0, new StringBuilder(33)) != 0)
            {
                Methods.WriteToLog("Unable to start a Restart Manager session");
                return;
            }

            // The try begins only after a successful start, so the finally never ends a session
            // that was not opened.
            try
            {
                uint needed, count = 0, rebootReasons = 0;
                // Only files are registered; a null filePaths throws at Length inside the try, and
                // the session is still ended.
                if (RmRegisterResources(session, (uint)filePaths.Length, filePaths, 0, null, 0, null) != 0)
                {
                    Methods.WriteToLog("Unable to register files with Restart Manager");
                    return;
                }

                // The first call only tells how many processes hold the files.
                if (RmGetList(session, out needed, ref count, null, ref rebootReasons) != ErrorMoreData) return;

                // Only an ERROR_MORE_DATA first result reaches here; a success with no process
                // holding the files returned silently.
                RM_PROCESS_INFO[] processes = new RM_PROCESS_INFO[needed];
                // Count goes in as the array's capacity and comes back as the number filled; if
                // more processes appeared between the calls, the result is nonzero and logged as a
                // failure.
                count = needed;
                if (RmGetList(session, out needed, ref count, processes, ref rebootReasons) != 0)
                {
                    Methods.WriteToLog("Unable to list processes that use files");
                    return;
                }

                // Bounded by count, the entries actually filled, not by the array length.
                for (int i = 0; i < count; i++)
                {
                    // Each kill has its own try, so a process that has already exited or cannot be
                    // killed is logged and the loop goes on.
                    try
                    {
                        Process.GetProcessById(processes[i].Process.dwProcessId).Kill();
                        Methods.WriteToLog(processes[i].strAppName + " (" + processes[i].Process.dwProcessId + ") was using files and was killed");
                    }
                    catch (Exception ex)
                    {
                        Methods.WriteToLog("Unable to kill " + processes[i].strAppName + ": " + ex.Message);
                    }
                }
            }
            finally
            {
                // Runs on every return inside the try as well, including the silent one after the
                // first RmGetList.
                RmEndSession(session);
            }
        }
    }
}
