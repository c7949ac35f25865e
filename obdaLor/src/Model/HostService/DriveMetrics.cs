using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// What this machine tells of one of its drives.
    /// </summary>
    public static class DriveMetrics
    {
        public class DriveDescription
        {
            /// <summary>
            /// The volume's serial number as Windows shows it, e.g. "1A2B-3C4D".
            /// </summary>
            public string SerialNumber { get; set; }

            /// <summary>
            /// Why the drive could not be described; null when it was.
            /// </summary>
            public Exception Error { get; set; }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, System.Text.StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, System.Text.StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        /// <summary>
        /// Describes the drive of that root, e.g. "D:\"; a drive that is not ready, or whose
        /// volume cannot be read (the serial number is read through Windows), gives the reason
        /// in Error.
        /// </summary>
        public static DriveDescription GetDriveDescription(string driveName)
        {
            DriveDescription description = new DriveDescription();
            try
            {
                DriveInfo drive = new DriveInfo(driveName);
                uint serialNumber, maximumComponentLength, fileSystemFlags;
                if (!GetVolumeInformation(drive.RootDirectory.FullName, null, 0, out serialNumber, out maximumComponentLength, out fileSystemFlags, null, 0))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                description.SerialNumber = string.Format("{0:X4}-{1:X4}", serialNumber >> 16, serialNumber & 0xFFFF);
            }
            catch (Exception ex)
            {
                description.Error = ex;
            }
            return description;
        }
    }
}
