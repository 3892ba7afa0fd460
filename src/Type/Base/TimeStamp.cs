using System;
using System.Collections;
using System.Collections.Generic;

namespace DranoBex.Runtime.Type.Base
{
    /// <summary>
    /// 适用于游戏内部使用的 获取自动前缀标记的方法， 为十六进制编码
    /// <b>为什么使用16进制？</b><br/>
    /// 1. 至少可翻倍32位分配数量，使得哈希表、数组可适度增大<br/>
    /// 2. 不采用64进制是因为写和读上均难以认知, 更测试数据吞吐密度，如果使用64进制分配字符那还不如直接分配 intmax
    /// </summary>
    class TimeStamp
    {
        /// <summary>
        /// 不需要调用构造，所有的方法和属性均为静态
        /// </summary>
        public TimeStamp()
        {

        }

        #region 等级配置
        /// <summary>
        /// 进制
        /// </summary>
        static readonly int DecimalDigit = 16;
        /// <summary>
        /// 进制位数
        /// </summary>
        static readonly int DecimalTotalWidth = 16;
        /// <summary>
        /// 进制头部数量
        /// </summary>
        static readonly int CompletePrefixZeroCount = 4;

        /// <summary>
        /// 所获数量
        /// </summary>
        static readonly int DecimalMaxCount = 65535;
        #endregion

        /// <summary>
        /// Unix时间戳函数
        /// </summary>
        static long unixTimestamp = 0;

        /// <summary>
        /// 指定 Timestamp 以确保数据的统一性
        /// </summary>
        /// <param name="timeStampName"></param>
        static protected void GetUniversalTimeFlag(out string timeStampName)
        {
            // Hex seconds padded on the right to 16 characters. The 4-character left pad has no
            // effect once the string is 16 long.
            timeStampName = Convert.ToString(Timestamp, DecimalDigit).PadRight(DecimalTotalWidth, '0').PadLeft(CompletePrefixZeroCount, '0');
        }

        /// <summary>
        /// 获取 公共时间戳 long类型
        /// </summary>
        public static long Timestamp => unixTimestamp = GetUniversalTimeFlag();

        /// <summary>
        /// Whole Unix seconds in UTC; calls within the same second return the same value.
        /// </summary>
        static long GetUniversalTimeFlag()
        {
            return ((DateTimeOffset)DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Next free index of a stamp, shared by every sequence so two sequences of the same second
        /// never hand out the same name.
        /// </summary>
        static long flagsIndexStamp;
        static int flagsIndexNext;
        static int NextFlagsIndex(long stamp)
        {
            if (stamp != flagsIndexStamp) { flagsIndexStamp = stamp; flagsIndexNext = 0; }
            return flagsIndexNext++;
        }

        /// <summary>
        /// 获取指示流程 针对时间戳进行分割
        /// </summary>
        public static string GetTimeFlagsName(long time, int index)
        {

            // Name is the 16-char hex time followed by the index in hex, left-padded to 4; for
            // example index 26 gives "001a".
            return Convert.ToString(time, DecimalDigit).PadRight(DecimalTotalWidth, '0') + Convert.ToString(index, DecimalDigit).PadLeft(CompletePrefixZeroCount, '0');
        }

        /// <summary>
        /// 获取指示序列 针对时间戳进行分割
        /// </summary>
        protected static IEnumerable<string> GetUniversalTimeFlagsNameList(int count)
        {
            // One stamp for the whole sequence keeps every name in it sharing the same prefix.
            long stamp = Timestamp;
            int maxCount = count;
            // Requests above 65535 are logged and cut down to 65535 names.
            if (count > DecimalMaxCount)
            {
                UnityEngine.Debug.LogError($"在获取有限名称时，所需名额超出预期 ({count}/{DecimalMaxCount})");
                maxCount = DecimalMaxCount;
            }

            for (int i = 0; i < maxCount; i++)
                yield return GetTimeFlagsName(stamp, NextFlagsIndex(stamp));
        }

        static IEnumerator<string> GetUniversalTimeFlagsNames()
        {
            long stamp = Timestamp;
            int count = 0;
            do
            {
                // Yields DecimalMaxCount + 1 names, then logs and ends.
                yield return GetTimeFlagsName(stamp, NextFlagsIndex(stamp));
                count++;
            } while (count <= DecimalMaxCount);
            UnityEngine.Debug.LogError($"在获取无限名称时，名额使用完毕 (>{DecimalMaxCount})；\r\n" +
                "如果这小于预期，请尝试手动重载；否则应当检查流程是否正常释放");
        }

        /// <summary>
        /// 避免复杂内容的重复填装, 针对序列采用的临时存储器配置
        /// </summary>
        IEnumerator<string> TimeFlagsTempStorage;
        bool TimeFlagsTempStorageValid = false;
        long TimeFlagsTempStorageStamp;
        /// <summary>
        /// 仅用于添加分代数据的指示序列 该方法可在指示时间戳相同的情况下快速取出逆序数据
        /// </summary>
        protected string GetUniversalTimeFlagsName()
        {
            // Restarts the sequence on first use or when this instance's second has passed, so no
            // instance goes on naming with an old stamp.
            long second = GetUniversalTimeFlag();
            if (TimeFlagsTempStorageStamp != second || !TimeFlagsTempStorageValid)
            {
                if (TimeFlagsTempStorageValid) TimeFlagsTempStorage.Dispose();
                TimeFlagsTempStorage = GetUniversalTimeFlagsNames();
                TimeFlagsTempStorageValid = true;
                TimeFlagsTempStorageStamp = second;
            }

            if (TimeFlagsTempStorage.MoveNext())
                return TimeFlagsTempStorage.Current;
            else
            {
                // Returns an empty string once the sequence is used up, so callers must not treat
                // it as a unique name.
                UnityEngine.Debug.LogError("在获取有限自动名称时，所需名额超出预期");
                return "";
            }
        }
    }

}
