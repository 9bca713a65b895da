/*
 * Drives both halves of a restore point through one native call. StartRestore sends a begin event
 * and returns the sequence number the call reports. EndRestore sends an end event that carries
 * that number. A caller keeps the number from StartRestore and passes it to EndRestore after its
 * changes. Both return before any native call unless the platform is Win32NT.
 */
using System;
using System.Runtime.InteropServices;

namespace yuc
{
    /// <summary>
    /// System Restore points through SRSetRestorePointW: StartRestore begins a system change and
    /// EndRestore ends the same one.
    /// </summary>
    public static class SysRestore
    {
        public enum RestoreType
        {
            ModifySettings = 12
        }

        private const int BeginSystemChange = 100;
        private const int EndSystemChange = 101;

        /// <summary>
        /// The begin or end event type, the restore type and the sequence number all travel in this
        /// one struct; EndRestore fills only the event and the number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        private struct RestorePointInfo
        {
            public int dwEventType;
            public int dwRestorePtType;
            public long llSequenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDescription;
        }

        /// <summary>
        /// Pack = 1 puts llSequenceNumber straight after nStatus at offset 4, with no padding; the
        /// layout must match what the native call writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct StateMgrStatus
        {
            public int nStatus;
            public long llSequenceNumber;
        }

        [DllImport("srclient.dll")]
        private static extern bool SRSetRestorePointW(ref RestorePointInfo pRestorePtSpec, out StateMgrStatus pSMgrStatus);

        /// <summary>
        /// Returns false with 0 where the call fails, or where the platform has no System Restore.
        /// </summary>
        public static bool StartRestore(string description, RestoreType restoreType, out long sequenceNumber)
        {
            sequenceNumber = 0;
            // On any other platform this returns false before loading srclient.dll, with
            // sequenceNumber already 0.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;

            RestorePointInfo info = new RestorePointInfo
            {
                dwEventType = BeginSystemChange,
                dwRestorePtType = (int)restoreType,
                szDescription = description
            };
            StateMgrStatus status;
            // On failure the status is not read, so the caller still gets 0.
            if (!SRSetRestorePointW(ref info, out status)) return false;

            sequenceNumber = status.llSequenceNumber;
            return true;
        }

        public static void EndRestore(long sequenceNumber)
        {
            // Same platform test as StartRestore, so an EndRestore(0) after a failed start does
            // nothing here.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;

            RestorePointInfo info = new RestorePointInfo
            {
                dwEventType = EndSystemChange,
                llSequenceNumber = sequenceNumber,
                szDescription = ""
            };
            StateMgrStatus status;
            // The result is discarded; a failed end is neither reported nor logged.
            SRSetRestorePointW(ref info, out status);
        }
    }
}
