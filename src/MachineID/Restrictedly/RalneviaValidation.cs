/*
 * Holds a permission record: a machine name, an allowed time window, and a word that packs a fuse
 * pattern and a version. It also converts the whole object to and from a text code. Encoding
 * serializes it, gzips that to Base64, then AES-encrypts with a caller key, and decoding runs the
 * same steps in reverse. IsValidated needs the time, machine-name and version checks to pass.
 * Recognition separately checks this host's first DNS IPv4 address against fixed allow and deny
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;
using SerializerHelper;
namespace DranoBex.Runtime.MachineID.Restrictedly
{
    [Serializable]
    internal class RalneviaValidation
    {
        #region Testing
        public static RalneviaValidation Instance { get; set; }
        /// <summary>
        /// The step order must stay the mirror of GetValidationCode, or codes produced here will
        /// not decode there.
        /// </summary>
        public static string GetCryptographic(RalneviaValidation target, string key)
        {
            var serialString = SerializerHelper.BinaryFormatterHelper.Serialized(target);
            var compressString = SerializerHelper.CompressHelper.GzipHelper.CompressStringToBase64(serialString);
            var cryptographicString = SerializerHelper.CompressHelper.AESHelper.EncryptStringAES(compressString, key);
            return cryptographicString;
        }

        /// <summary>
        /// Returns false with a warning when the code is null or empty. It also returns false for
        /// any exception during decryption, decompression or deserialization, such as one caused by
        /// a wrong key or a corrupted code.
        /// </summary>
        public static bool GetValidationCode(string code, string key, out RalneviaValidation target)
        {
            if (string.IsNullOrEmpty(code))
            {
                Debug.LogWarning("识别码不能为空！");
                target = null;
                return false;
            }
            try
            {
                var decryptString = SerializerHelper.CompressHelper.AESHelper.DecryptStringAES(code, key);
                var decompressString = SerializerHelper.CompressHelper.GzipHelper.DecompressBase64ToString(decryptString);
                target = SerializerHelper.BinaryFormatterHelper.Deserialized<RalneviaValidation>(decompressString);
                return true;
            }
            catch (Exception)
            {
                Debug.LogWarning("给定的识别码无效，请重试");
                target = null;
                return false;
            }
        }
        #endregion



        [Serializable]
        public class ValidatedStruct
        {
            /// <summary>
            /// The two masks do not overlap. The version uses the low 16 bits, and the fuse pattern
            /// uses only upper bits.
            /// </summary>
            const int TimeFuseBit = 0b_01101101_10110110_00000000_00000000;

            const int VersionFuseBit = 0x0000ffff;

            public string MachineName;

            public int FuseBit;



            /// <summary>
            /// With the default -1 end time, TryValidatedTime always fails and also breaks the
            /// fuse, so a real window must be set.
            /// </summary>
            public long PermissionStartTime = -1L;

            public long PermissionEndTime = -1L;




            public ValidatedStruct()
            {
                MachineName = MachinelID.GetMachineName();
                FuseBit = TimeFuseBit;
            }



            /// <summary>
            /// Uses ordinal, case-sensitive string equality against the current machine name.
            /// </summary>
            public bool TryValidatedMID()
            {
                var mid = MachinelID.GetMachineName();
                var validated = MachineName == mid;
                return validated;
            }





            /// <summary>
            /// Both bounds are exclusive. Once the current time passes the end, the fuse is
            /// damaged, which makes TryValidatedTimeFuse and later SetVersion calls fail.
            /// </summary>
            public bool TryValidatedTime()
            {
                long time = System.DateTime.Now.Ticks;
                if (time > PermissionEndTime) DilapidatedTimeFuse();
                var validated = PermissionStartTime < time && time < PermissionEndTime;
                return validated;
            }



            /// <summary>
            /// True only while every bit of TimeFuseBit is still set in FuseBit.
            /// </summary>
            public bool TryValidatedTimeFuse() => TimeFuseBit == (FuseBit & TimeFuseBit);




            /// <summary>
            /// Keeps the version bits and replaces the fuse bits with a random value masked to
            /// TimeFuseBit.
            /// </summary>
            public void DilapidatedTimeFuse()
            {
                var upMark = (int)(MacroMath.RandomFloat(0.5f, 0.9f) * int.MaxValue) & TimeFuseBit;
                FuseBit = (FuseBit & VersionFuseBit) | upMark;
            }


            /// <summary>
            /// DateTime(long) throws ArgumentOutOfRangeException for negative ticks, which includes
            /// the -1 default. The time is formatted as local.
            /// </summary>
            public string GetStartTime()
            {
                string s = new DateTime(PermissionStartTime).ToString("yyyy-MM-dd HH:mm");
                return s;
            }
            public string GetEndTime()
            {
                return new DateTime(PermissionEndTime).ToString("yyyy-MM-dd HH:mm");
            }



            /// <summary>
            /// The version can only rise. Only the low 16 bits of the input count, so 0x10005 acts
            /// as 5. From stored 3, SetVersion(5) returns true. Calling it with 5 again keeps the
            /// value and returns false. A lower input or a broken fuse sets FuseBit to int.MaxValue
            /// and returns false.
            /// </summary>
            public bool SetVersion(int version)
            {

                int bitV = FuseBit & VersionFuseBit;
                int inputV = version & VersionFuseBit;
                if (TryValidatedTimeFuse())
                {
                    if (inputV >= bitV)
                    {
                        FuseBit = TimeFuseBit | inputV;
                        return inputV != bitV;
                    }
                }
                FuseBit = int.MaxValue;
                return false;
            }

            /// <summary>
            /// Any nonzero version passes. A new record holds version 0 until SetVersion raises it.
            /// </summary>
            public bool TryValidatedVersion()
            {
                int bitV = FuseBit & VersionFuseBit;
                return 0 < bitV;
            }


        }


        public ValidatedStruct LocalMID = null;

        List<MachinelID.MachineLocalIdCode> RegisteredIdCodfe = new List<MachinelID.MachineLocalIdCode>();


        /// <summary>
        /// The time check runs first, so its fuse side effect happens before the other checks. A
        /// null LocalMID, which is possible after deserialization, throws here.
        /// </summary>
        public bool IsValidated => LocalMID.TryValidatedTime() && LocalMID.TryValidatedMID() && LocalMID.TryValidatedVersion();

        public RalneviaValidation()
        {
            LocalMID = new ValidatedStruct();
        }
    }







    internal static class Recognition
    {
        public enum Sensitivitylevel
        {
            Low = 1, High = 2, Highest = 3
        }

        static readonly HashSet<string> LocalHost4BlackList = new HashSet<string>()
        {
            "192.168.0.63",
            "192.168.0.82"
        };

        static readonly HashSet<string> LocalHost4WhiteList = new HashSet<string>()
        {
            "192.168.31.161","192.168.0.50", "192.168.0.33"
        };

        static readonly HashSet<string> SecretKeyPart = new HashSet<string>();

        /// <summary>
        /// Checks only the first IPv4 address from DNS. If there is none, the host counts as not
        /// listed.
        /// </summary>
        public static bool IsThisHostInBlackList()
        {
            if (IPHelper.GetLocalHostIpv4(out IPAddress inputIp))
                return LocalHost4BlackList.Contains(inputIp.ToString());
            else return false;
        }

        public static bool IsThisHostInWhiteList()
        {
            if (IPHelper.GetLocalHostIpv4(out IPAddress inputIp))
                return LocalHost4WhiteList.Contains(inputIp.ToString());
            else return false;
        }


        /// <summary>
        /// Low passes anything not denied. High lets an allow entry override a deny entry. Highest
        /// needs the address to be allowed and not denied. An undefined level value returns false.
        /// </summary>
        public static bool IsThisHostPassFilteringRule(Sensitivitylevel level = Sensitivitylevel.Highest)
        {
            switch (level)
            {
                case Sensitivitylevel.Low:
                    return !IsThisHostInBlackList();

                case Sensitivitylevel.High:
                    return IsThisHostInWhiteList() || !IsThisHostInBlackList();

                case Sensitivitylevel.Highest:
                    return IsThisHostInWhiteList() && !IsThisHostInBlackList();
            }
            return false;
        }








    }



}
