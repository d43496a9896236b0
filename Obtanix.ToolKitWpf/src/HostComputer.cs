using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Obtanix.ToolKitWpf
{
    public static class HostComputer
    {
        #region private const

        private const string Cls_Win32_DesktopMonitor = "Win32_DesktopMonitor";
        private const string Cls_Win32_DisplayConfiguration = "Win32_DisplayConfiguration";
        private const string Cls_Win32_ComputerSystem = "Win32_ComputerSystem";
        private const string Cls_Win32_Processor = "Win32_Processor";
        private const string Cls_Win32_BIOS = "Win32_BIOS";
        private const string Cls_Win32_BaseBoard = "Win32_BaseBoard";

        #endregion

        #region public methods

        /// <summary>
        /// Return Host LCD Resolution
        /// </summary>
        public static string GetScreenResolution()
        {
            // Values from the last monitor instance win; missing values give an output such as " x
            // 1080".
            string height = string.Empty;
            string width = string.Empty;
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_DesktopMonitor);
                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    object _height = searchObj["ScreenHeight"];
                    if (_height != null)
                    {
                        height = _height.ToString();
                    }

                    object _width = searchObj["ScreenWidth"];
                    if (_width != null)
                    {
                        width = _width.ToString();
                    }

                    searchObj.Dispose();
                }
            }
            catch
            {
            }
            return width + " x " + height;
        }

        /// <summary>
        /// Return Host DPI
        /// </summary>
        public static string GetDPI()
        {
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_DisplayConfiguration);
                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    object result = searchObj["LogPixels"];
                    searchObj.Dispose();
                    if (result != null)
                    {
                        return result.ToString();
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Return Host OEM Name
        /// </summary>
        public static string GetOemName()
        {
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_ComputerSystem);
                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    object _Manufacturer = searchObj["Manufacturer"];
                    searchObj.Dispose();
                    if (_Manufacturer != null)
                    {
                        return _Manufacturer.ToString();
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Return Host Device Model
        /// </summary>
        public static string GetDeviceModel()
        {
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_ComputerSystem);
                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    object Model = searchObj["Model"];
                    searchObj.Dispose();
                    if (Model != null)
                    {
                        return Model.ToString();
                    }
                }

            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a hash built from various hardware ids to ensure a unique hardware id across machines. Sequence of Ids in hash are machine disk id, bios serial number, cpu ids and motherboard attributes.
        /// </summary>
        /// <param name="driveLetter">Machine drive to be query for hardware disk uuid</param>
        /// <returns>Unique Hardware ID of concatenated hardware ids to ensure a unique hardware id across machines</returns>
        public static string GetUniqueHardwareIDString(string driveLetter)
        {
            // A trailing backslash is removed so "C:\" becomes "C:", the form used as the logical
            // disk DeviceID.
            driveLetter = driveLetter.TrimEnd(new char[] { '\\' });

            var logicalToPartitionscope = new ManagementScope(@"\root\cimv2")
            {
                Options = { Impersonation = ImpersonationLevel.Impersonate }
            };

            // Backslashes and quotes are escaped because the drive text is embedded in a quoted
            // WQL string literal.
            var escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("\"", "\\\"");
            var logicalDiskToPartition = new ObjectQuery("ASSOCIATORS OF {win32_logicaldisk.DeviceID=\"" + escapedDriveLetter + "\"} where assocclass=Win32_LogicalDiskToPartition");
            var logicalDiskToPartitionSearcher = new ManagementObjectSearcher(logicalToPartitionscope, logicalDiskToPartition);
            var diskDriveSearcher = logicalDiskToPartitionSearcher;

            // The first partition of the logical disk leads to the physical disk drive that holds it.
            foreach (ManagementObject partition in logicalDiskToPartitionSearcher.Get())
            {
                diskDriveSearcher = new ManagementObjectSearcher(logicalToPartitionscope, new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID=\"" + partition["DeviceID"] + "\"} where assocclass=Win32_DiskDriveToDiskPartition"));
                break;
            }
            
            string result = null;

            // The first drive gets the result. The assumption being that it is highly unlikely a computer would have more than one physical
            // partition that is not media based.
            foreach (ManagementObject disk in diskDriveSearcher.Get())
            {
                // A plain serial, one without '&', is hashed on its own.
                result = ExtractSerialNumber(disk, false);

                if (!String.IsNullOrEmpty(result))
                {
                    break;
                }

                // If the third PnP segment contains '&', it is accepted anyway and combined with
                // BIOS, CPU and baseboard ids to make the value more distinctive.
                result = ExtractSerialNumber(disk, true) + GetBiosSerialNumber() + GetCpuIdentifiers() + GetBaseBoardIdentifiers();
                break;
            }

            //Last Resort
            if (String.IsNullOrEmpty(result))
            {
                // Used when no partition is found or every id source is empty.
                result = Environment.MachineName;
            }

            // Only the first four bytes of the SHA-256 digest are kept, read as a little-endian
            // Int32 and written as hex without padding, so the id has 1 to 8 hex digits.
            return BitConverter.ToInt32(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(result)), 0).ToString("x");
        }

        /// <summary>
        /// Extracts serial number from the disk drive
        /// </summary>
        /// <param name="win32_diskDrive">Win32 Object for Searching Disk Drive PnPDeviceID containing disk serial number</param>
        /// <param name="allowPnpID">Allow PnpID in place of Serial number. The PnPID is the full path id of the physical device, such as the model, device, and object id.</param>
        /// <returns>Serial number represented as a string otherwise empty string</returns>
        private static string ExtractSerialNumber(ManagementObject win32_diskDrive, bool allowPnpID)
        {
            // The PnP id is split on backslashes and its third segment is treated as the serial;
            // an id with fewer than three segments throws IndexOutOfRangeException.
            const int serialNoIndex = 2;

            if (win32_diskDrive["PNPDeviceID"] != null)
            {
                var serialNumberArray = win32_diskDrive["PNPDeviceID"].ToString().Split('\\');
                var serialNumber = serialNumberArray[serialNoIndex];

                // A segment containing '&' is rejected unless allowPnpID is set.
                if (allowPnpID || !serialNumber.Contains("&"))
                {
                    return serialNumber;
                }
            }

            //Return Empty String if current disk is a multi-media drive
            return string.Empty;
        }

        private static void AddStringId(ManagementObject mo, string idName, ref string aggregateString)
        {
            try
            {
                // A non-string property throws InvalidCastException and is skipped by the catch,
                // leaving the aggregate unchanged.
                string propValue = (string)mo[idName];
                if (propValue != null)
                {
                    aggregateString += propValue;
                }
            }
            catch
            {
                // Do not exceptions from it to cause problems.
            }
        }

        private static string GetCpuIdentifiers()
        {
            string strIdentifier = string.Empty;
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_Processor);

                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    //Eliminate Excess Cpu Ids
                    const ushort physicalProcessorType = 3; //Central Processor (3)

                    var processorType = searchObj["ProcessorType"];

                    if (processorType != null && (ushort)processorType == physicalProcessorType)
                    {
                        AddStringId(searchObj, "UniqueId", ref strIdentifier);
                        AddStringId(searchObj, "ProcessorId", ref strIdentifier);
                        AddStringId(searchObj, "Name", ref strIdentifier);
                        AddStringId(searchObj, "Manufacturer", ref strIdentifier);
                    }

                    searchObj.Dispose();

                    // Stops after the first processor that produced any id, so multi-socket
                    // machines hash only one CPU.
                    if (strIdentifier.Length > 0)
                    {
                        break;
                    }
                }
            }
            catch
            {
                //Do nothing. Invalid CPU Id
            }
            return strIdentifier;
        }

        private static string GetBaseBoardIdentifiers()
        {
            string strIdentifier = string.Empty;
            try
            {
                ManagementClass processor = new ManagementClass(Cls_Win32_BaseBoard);
                foreach (ManagementObject obj in processor.GetInstances())
                {
                    AddStringId(obj, "Model", ref strIdentifier);
                    AddStringId(obj, "Manufacturer", ref strIdentifier);
                    AddStringId(obj, "Name", ref strIdentifier);
                    AddStringId(obj, "SerialNumber", ref strIdentifier);

                    obj.Dispose();
                }
            }
            catch
            {
            }
            return strIdentifier;
        }

        /// <summary>
        /// Return Bios Serial Number
        /// </summary>
        private static string GetBiosSerialNumber()
        {
            string strIdentifier = string.Empty;
            try
            {
                ManagementClass mc = new ManagementClass(Cls_Win32_BIOS);

                foreach (ManagementObject searchObj in mc.GetInstances())
                {
                    // Only the first BIOS instance's serial is used; a null value here lets later
                    // instances fill it in.
                    if (strIdentifier == string.Empty)
                    {
                        strIdentifier = (string)searchObj["SerialNumber"];
                    }
                    searchObj.Dispose();
                }
            }
            catch
            {
            }

            return strIdentifier ?? string.Empty;
        }

        #endregion
    }
}
