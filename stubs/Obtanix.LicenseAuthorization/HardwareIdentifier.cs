// Stand-in for the licence authorization library's drive identifier: a drive of this machine that a
// licence can be bound to, read through System.IO.DriveInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obtanix.LicenseAuthorization
{
    public class HardwareIdentifier
    {
        public enum Validity_
        {
            Valid,
            WarnLicensing,
            Invalid
        }

        private HardwareIdentifier(DriveInfo drive)
        {
            DriveLetter = drive.Name.TrimEnd('\\', '/');
            if (DriveLetter.Length == 0)
            {
                DriveLetter = drive.Name;
            }

            DisplayName = GetVolumeName(drive);
            Validity = GetValidity(drive);
            Identity = DriveLetter + "|" + DisplayName + "|" + (drive.IsReady ? drive.TotalSize : 0);
        }

        public Validity_ Validity { get; }

        public string DisplayName { get; }

        public string DriveLetter { get; }

        /// <summary>
        /// What tells this drive from others: its root, volume name and size.
        /// </summary>
        public string Identity { get; }

        /// <summary>
        /// The identifier of the drive with that root, e.g. "C:"; throws when there is no such drive.
        /// </summary>
        public static HardwareIdentifier CreateHardDriveIdentifier(string driveRoot)
        {
            return new HardwareIdentifier(new DriveInfo(driveRoot));
        }

        /// <summary>
        /// The volume name of the drive with that root; "Local Disk" when it has none or cannot
        /// be read.
        /// </summary>
        public static string GetVolumeName(string driveRoot)
        {
            try
            {
                return GetVolumeName(new DriveInfo(driveRoot));
            }
            catch (ArgumentException)
            {
                return "Local Disk";
            }
        }

        /// <summary>
        /// The identifiers of the removable (USB) drives present.
        /// </summary>
        public static IEnumerable<HardwareIdentifier> CreateUsbHardwareIds()
        {
            return DriveInfo.GetDrives()
                .Where(drive => drive.DriveType == DriveType.Removable)
                .Select(drive => new HardwareIdentifier(drive))
                .ToList();
        }

        private static string GetVolumeName(DriveInfo drive)
        {
            try
            {
                return drive.IsReady && !string.IsNullOrEmpty(drive.VolumeLabel) ? drive.VolumeLabel : "Local Disk";
            }
            catch (IOException)
            {
                return "Local Disk";
            }
        }

        /// <summary>
        /// A licence is bound to a fixed or removable drive that can be read; a network, optical
        /// or memory drive cannot hold one.
        /// </summary>
        private static Validity_ GetValidity(DriveInfo drive)
        {
            if (!drive.IsReady)
            {
                return Validity_.Invalid;
            }

            switch (drive.DriveType)
            {
                case DriveType.Fixed:
                case DriveType.Removable:
                    return Validity_.Valid;
                case DriveType.Ram:
                    return Validity_.WarnLicensing;
                default:
                    return Validity_.Invalid;
            }
        }
    }
}
