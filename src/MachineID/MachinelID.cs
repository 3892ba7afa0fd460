/*
 * Collects hardware and host facts used to identify a machine, mostly through WMI queries on
 * Win32_Processor, Win32_PhysicalMemory, Win32_DiskDrive and Win32_LogicalDisk. Most queries go
 * through GetPropertyFromQuery. It returns one string per instance with a non-null value and stops
 * early on a ManagementException. MachineLocalIdCode captures these facts once, when it is
 * constructed, and then compares or hashes that snapshot. The static GetMachineSequenceCode and
 * GetMachineHash256Code query the machine afresh each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.MachineID
{
    internal static class MachinelID
    {


        /// <summary>
        /// A serializable snapshot of this machine. Its constructor fills the fields in.
        /// </summary>
        [Serializable]
        public class MachineLocalIdCode
        {

            #region SerializeArea
            /// <summary>
            /// Creation time in ticks. None of the comparisons or the hash read it.
            /// </summary>
            public long SpawnTick = DateTime.Now.Ticks;
            public string MachineName = string.Empty;
            public string CpuName = string.Empty;
            public string CpuId = string.Empty;

            public string MemoryCapacity = string.Empty;
            public string MemoryType = string.Empty;
            public string MemorySpeed = string.Empty;
            public string MemoryFormFactor = string.Empty;

            public string DiskInfo = string.Empty;
            public string IpAddress = string.Empty;


            #endregion
            public MachineLocalIdCode()
            {
                // Fields are filled in order. If one call throws, that field and every later one
                // keep string.Empty, and only a warning is logged, so a partial snapshot is still
                // produced.
                try
                {
                    MachineName = GetMachineName();
                    CpuName = GetCPUName();
                    CpuId = GetCPUProcessorId();
                    MemoryCapacity = GetMemoryCapacity().ListToString();
                    MemoryType = GetMemoryType().ListToString();
                    MemorySpeed = GetMemorySpeed().ListToString();
                    MemoryFormFactor = GetMemoryFormFactor().ListToString();
                    DiskInfo = GetLogicalDiskInfo().ListToString();
                    IpAddress = IPHelper.GetAllLocalHostIp().Select(a => a.ToString()).ToList().ListToString();
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning(ex);
                }
            }

            /// <summary>
            /// Hashes only the CPU and memory fields. Machine name, disk and IP are left out, so
            /// the hash does not change when those do.
            /// </summary>
            public string GetMachineHash256Code()
            {

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(this.CpuName);
                sb.Append(this.CpuId);
                sb.Append(this.MemoryCapacity);
                sb.Append(this.MemoryType);
                sb.Append(this.MemorySpeed);
                sb.Append(this.MemoryFormFactor);
                using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] hashValue = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
                    return System.Text.Encoding.UTF8.GetString(hashValue);
                }
            }


            /// <summary>
            /// Compares machine name, CPU and memory, but not DiskInfo or IpAddress. That makes
            /// this check looser than the == operator.
            /// </summary>
            public bool IsTotalSameMachine(MachineLocalIdCode other)
            {
                if (other == null) return false;
                // This uses the overloaded == operator, which also compares disk and IP. So it
                // returns early only when all nine fields match.
                if (this == other) return true;
                bool compareasult = other.MachineName == MachineName &&
                    other.CpuName == CpuName && other.CpuId == CpuId &&
                    other.MemoryCapacity == MemoryCapacity && other.MemoryType == MemoryType
                    && other.MemorySpeed == MemorySpeed && other.MemoryFormFactor == MemoryFormFactor;
                return compareasult;
            }



            /// <summary>
            /// ReferenceEquals is needed here because using == on the operands would call this
            /// operator again and recurse. Both-null gives true and one-null gives false. Otherwise
            /// all nine string fields must match, and SpawnTick is ignored.
            /// </summary>
            public static bool operator ==(MachineLocalIdCode self, MachineLocalIdCode other)
            {
                if (ReferenceEquals(self, other)) return true;
                if (ReferenceEquals(self, null) || ReferenceEquals(other, null)) return false;

                bool compareasult = self.MachineName == other.MachineName;
                compareasult &= self.CpuName == other.CpuName;
                compareasult &= self.CpuId == other.CpuId;
                compareasult &= self.MemoryCapacity == other.MemoryCapacity;
                compareasult &= self.MemoryType == other.MemoryType;
                compareasult &= self.MemorySpeed == other.MemorySpeed;
                compareasult &= self.MemoryFormFactor == other.MemoryFormFactor;

                compareasult &= self.DiskInfo == other.DiskInfo;
                compareasult &= self.IpAddress == other.IpAddress;
                return compareasult;
            }
            public static bool operator !=(MachineLocalIdCode self, MachineLocalIdCode other)
            {
                return !(self == other);
            }

        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }
        /// <summary>
        /// FirstOrDefault keeps only the first processor instance. It gives null if the query fails
        /// or returns no value.
        /// </summary>
        public static string GetCPUName()
        {
            string wqlQuery = "SELECT Name FROM Win32_Processor";
            return GetPropertyFromQuery(wqlQuery, "Name").FirstOrDefault();
        }
        public static string GetCPUSpeed()
        {
            string wqlQuery = "SELECT MaxClockSpeed FROM Win32_Processor";
            return GetPropertyFromQuery(wqlQuery, "MaxClockSpeed").FirstOrDefault();
        }

        /// <summary>
        /// 这是cpu制造时写入的特征码
        /// </summary>
        /// <returns></returns>
        public static string GetCPUProcessorId()
        {
            string wqlQuery = "SELECT ProcessorId FROM Win32_Processor";
            return GetPropertyFromQuery(wqlQuery, "ProcessorId").FirstOrDefault();
        }


        /// <summary>
        /// Sums NumberOfLogicalProcessors over every processor instance. A null count converts to
        /// 0. On a ManagementException it returns false, leaving the partial total in the out
        /// value.
        /// </summary>
        public static bool GetCPULogicalProcessors(out int totalLogicalProcessors)
        {
            totalLogicalProcessors = 0;
            string query = "SELECT NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor";
            var processorsearch = new ManagementObjectSearcher(query);
            try
            {
                foreach (ManagementObject result in processorsearch.Get())
                {
                    int numberOfCores = result["NumberofCores"] == null ? 1 : Convert.ToInt32(result["NumberofCores"]);
                    int logicalProcessors = Convert.ToInt32(result["NumberOfLogicalProcessors"]);
                    totalLogicalProcessors += logicalProcessors;
                }

                return true;
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
                return false;
            }


        }


        public static List<string> GetMemoryLocator()
        {
            string wqlQuery = "SELECT DeviceLocator FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "DeviceLocator");
        }
        public static List<string> GetMemoryCapacity()
        {
            string wqlQuery = "SELECT Capacity FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "Capacity");
        }


        public static List<string> GetMemoryType()
        {
            string wqlQuery = "SELECT MemoryType FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "MemoryType");
        }
        public static List<string> GetMemorySpeed()
        {
            string wqlQuery = "SELECT Speed FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "Speed");
        }
        public static List<string> GetMemoryFormFactor()
        {
            string wqlQuery = "SELECT FormFactor FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "FormFactor");
        }
        public static List<string> GetMemoryErrorCorrectingType()
        {
            string wqlQuery = "SELECT ErrorCorrectingType FROM Win32_PhysicalMemory";
            return GetPropertyFromQuery(wqlQuery, "ErrorCorrectingType");
        }




        /// <summary>
        /// 磁盘的仅仅是序列号 无法索引到
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDiskSerialNumber()
        {
            string wqlQuery = "SELECT SerialNumber FROM Win32_DiskDrive";
            return GetPropertyFromQuery(wqlQuery, "SerialNumber");
        }


        /// <summary>
        /// Counts drive instances whose DeviceID is not null.
        /// </summary>
        public static int GetPhysicalDiskCount()
        {
            string wqlQuery = "SELECT * FROM Win32_DiskDrive";
            var count = GetPropertyFromQuery(wqlQuery, "DeviceID").Count;
            return count;
        }


        public static int GetLogicalDiskCount()
        {
            string wqlQuery = "SELECT * FROM Win32_LogicalDisk";
            var count = GetPropertyFromQuery(wqlQuery, "DeviceID").Count;
            return count;
        }




        /// <summary>
        /// Sizes are byte counts as strings, in enumeration order. This list and the free-space
        /// list each skip their own nulls, so their indices line up only when both values exist on
        /// the same drives.
        /// </summary>
        public static List<string> GetDiskSizes()
        {
            string wqlQuery = "SELECT * FROM Win32_LogicalDisk";
            var sizes = GetPropertyFromQuery(wqlQuery, "Size");
            return sizes;
        }

        public static List<string> GetDiskFreespaces()
        {
            string wqlQuery = "SELECT * FROM Win32_LogicalDisk";
            var sizes = GetPropertyFromQuery(wqlQuery, "FreeSpace");
            return sizes;
        }




        /// <summary>
        /// Builds one line per logical drive, each with its letter, total size and free space.
        /// Drives without Size or FreeSpace, such as empty removable drives, are skipped. The ulong
        /// casts rely on WMI returning these values as boxed UInt64.
        /// </summary>
        public static List<string> GetLogicalDiskInfo()
        {

            List<string> drivesandsize = new List<string>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk"))
            {
                foreach (ManagementObject drive in searcher.Get())
                {
                    if (drive["Size"] == null || drive["FreeSpace"] == null) continue;
                    string deviceId = drive["DeviceID"].ToString(); // 驱动器号
                    string totalSize = FormatByteSize((ulong)drive["Size"]); // 总容量
                    string freeSpace = FormatByteSize((ulong)drive["FreeSpace"]); // 可用空间

                    drivesandsize.Add($"驱动器: {deviceId}, 总容量: {totalSize}, 可用空间: {freeSpace}");
                }
            }


            return drivesandsize;

        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or TB is reached. For example, 1610612736
        /// becomes 1572864 KB, then 1536 MB, then 1.5 GB, giving "1.50 GB". Values of 1024 TB and
        /// more stay in TB. The decimal separator follows the current culture.
        /// </summary>
        private static string FormatByteSize(ulong bytes)
        {
            const int unit = 1024;
            string[] unitstart = { "B", "KB", "MB", "GB", "TB" };
            int unitindex = 0;
            var size = (double)bytes;
            while (size >= unit && unitindex < unitstart.Length - 1)
            {
                unitindex++;
                size /= unit;
            }
            return $"{size:F2} {unitstart[unitindex]}"; // 保留两位小数
        }



        /// <summary>
        /// Concatenates machine name, CPU name, processor id, then each memory module's form factor
        /// joined with its capacity, with "-" between modules. For example, form factors ["1","1"]
        /// and capacities ["4","8"] give "14-18". Zip stops at the shorter list. A null CPU value
        /// appends nothing.
        /// </summary>
        public static string GetMachineSequenceCode()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(MachinelID.GetMachineName());
            sb.Append(MachinelID.GetCPUName());
            sb.Append(MachinelID.GetCPUProcessorId());
            sb.Append(string.Join("-", MachinelID.GetMemoryFormFactor().Zip(MachinelID.GetMemoryCapacity(), (a, b) => a + b)));
            return sb.ToString();
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the UTF-8 sequence code. Unlike the instance hash,
        /// this one includes the machine name.
        /// </summary>
        public static byte[] GetMachineHash256Code()
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(GetMachineSequenceCode()));
            }
        }



        /// <summary>
        /// Converts each instance's property to a string, skipping nulls. A ManagementException is
        /// printed, and the results gathered before it are returned.
        /// </summary>
        private static List<string> GetPropertyFromQuery(string wqlQuery, string propertyName)
        {
            List<string> results = new List<string>();
            var searcher = new ManagementObjectSearcher(wqlQuery);
            try
            {
                foreach (ManagementObject result in searcher.Get())
                {
                    if (result[propertyName] == null) continue;
                    results.Add(result[propertyName].ToString());
                }
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
            }

            return results;
        }



    }






}
