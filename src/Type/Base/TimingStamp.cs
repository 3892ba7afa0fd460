/*
 * Wraps one tick count and a flag telling whether it is an instant (DateTime) or a duration
 * (TimeSpan). The Datetime and TimeSpan properties read the same ticks either way, and the format
 * properties build on them. The operators work on raw ticks, each choosing the result's flag by
 * its own rule. Conversions to and from double use seconds.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.Type.Base
{
    /// <summary>
    /// 特殊用途的的结构体,可以这样构造:
    /// TimingStamp stamp = TimingStamp.Now;
    /// TimingStamp stamp = (TimingStamp)time.elapsedTime;
    /// </summary>
    [Serializable]
    public struct TimingStamp
    {
        /// <summary>
        /// 时间戳为0的时间
        /// </summary>
        public static readonly TimingStamp ZeroDatetime = new TimingStamp(0L, true);
        /// <summary>
        /// 时间戳为0的时间
        /// </summary>
        public static readonly TimingStamp ZeroTimeSpan = new TimingStamp(0L, false);
        /// <summary>
        /// 最大时间戳的时间
        /// </summary>
        public static readonly TimingStamp EndDatetime = new TimingStamp(long.MaxValue, true);
        /// <summary>
        /// 最大时间戳的时间
        /// </summary>
        public static readonly TimingStamp EndTimeSpan = new TimingStamp(long.MaxValue, false);
        /// <summary>
        /// 获取当前的快照
        /// </summary>
        public static TimingStamp Now => new TimingStamp(DateTime.Now);


        /// <summary>
        /// Counted in 100-nanosecond ticks, the unit of DateTime.Ticks and TimeSpan.Ticks.
        /// </summary>
        [SerializeField]
        private long tickTime;
        /// <summary>
        /// A default-constructed stamp has false here, so it reads as a zero duration.
        /// </summary>
        [SerializeField]
        private bool isDateTime;

        /// <summary>
        /// 通过时间戳获取当前时间
        /// </summary>
        public DateTime Datetime
        {
            // Ticks outside the DateTime range, such as a negative result of subtraction, read as
            // DateTime.MaxValue. The setter also marks the stamp as an instant.
            get => GetAsDatetime(tickTime);
            set => SetAsDatetime(value);
        }
        /// <summary>
        /// 通过时间戳获取当前的时间差
        /// </summary>
        public TimeSpan TimeSpan
        {
            // Reads the ticks as a duration even on an instant stamp. The setter marks the stamp
            // as a duration.
            get => GetAsTimeSpan(tickTime);
            set => SetAsTimeSpan(value);
        }
        public bool IsDatetime => isDateTime;
        public bool IsTimeSpan => !isDateTime;

        #region 输出模式
        /// <summary>
        /// The auto properties pick a date or a span format from the flag.
        /// </summary>
        public string auto_yyyyMMddhhmmss => isDateTime ? date_yyyyMMddhhmmss : span_hhmmss;
        public string auto_hhmmssfff => isDateTime ? date_hhmmss : span_hhmmss;
        public string auto_mmss => isDateTime ? date_mmss : span_mmss;

        /// <summary>
        /// Total hours are truncated and not capped at 24: 27 h 5 min 9 s gives 27:05:09.
        /// </summary>
        public string span_hhhhmmss => string.Format("{0:00}:{1:mm}:{1:ss}", (int)TimeSpan.TotalHours, TimeSpan);
        /// <summary>
        /// Total minutes work the same way: 75 min 3 s gives 75:03.
        /// </summary>
        public string span_mmmmss => string.Format("{0:00}:{1:ss}", (int)TimeSpan.TotalMinutes, TimeSpan);
        public string span_ssss => string.Format("{0:00}", (int)TimeSpan.TotalSeconds);
        /// <summary>
        /// The hh field is the hours part within a day, so a span of 25 hours prints 01 here and
        /// the day is dropped.
        /// </summary>
        public string span_hhmmssfff => TimeSpan.ToString(@"hh\:mm\:ss\:fff");
        public string span_hhmmss => TimeSpan.ToString(@"hh\:mm\:ss");
        public string span_mmssfff => TimeSpan.ToString(@"mm\:ss\.fff");
        public string span_mmss => TimeSpan.ToString(@"mm\:ss");

        /// <summary>
        /// Shows all seven fractional digits, one per tick, with HH on a 24-hour clock.
        /// </summary>
        public string data_yyyyMMddhhmmssfff => Datetime.ToString("yyyy-MM-dd HH:mm:ss:fffffff");
        public string date_yyyyMMddhhmmss => Datetime.ToString("yyyy-MM-dd HH:mm:ss");
        public string date_MMddhhmmss => Datetime.ToString("MM-dd HH:mm:ss");
        public string date_ddhhmmss => Datetime.ToString("dd HH:mm:ss");
        public string date_hhmmss => Datetime.ToString("HH:mm:ss");
        public string date_hhmmssfff => Datetime.ToString("HH:mm:ss:fffffff");
        public string date_mmss => Datetime.ToString("mm:ss");
        #endregion

        public TimingStamp(DateTime datetime)
        {
            this.tickTime = datetime.Ticks;
            isDateTime = true;
        }
        public TimingStamp(TimeSpan timeSpan)
        {
            this.tickTime = timeSpan.Ticks;
            isDateTime = false;
        }
        public TimingStamp(long tick, bool isDatetime)
        {
            this.tickTime = tick;
            isDateTime = isDatetime;
        }

        private DateTime GetAsDatetime(long tick)
        {
            if (tick >= DateTime.MinValue.Ticks && tick <= DateTime.MaxValue.Ticks)
                return new DateTime(tick);
            else
                return new DateTime(DateTime.MaxValue.Ticks);
        }
        private TimeSpan GetAsTimeSpan(long tick)
        {
            // A span may be negative, such as a later time subtracted from an earlier one.
            return new TimeSpan(tick);
        }
        private void SetAsDatetime(DateTime datetime)
        {
            tickTime = datetime.Ticks;
            isDateTime = true;
        }
        private void SetAsTimeSpan(TimeSpan timeSpan)
        {
            tickTime = timeSpan.Ticks;
            isDateTime = false;
        }

        public static bool TryParse(string data, out TimingStamp timingStamp)
        {
            // DateTime is tried first, so a text like 12:30 that also parses as a time of day
            // becomes an instant. True is returned only for this branch.
            if (DateTime.TryParse(data, out DateTime _datetime))
            {
                timingStamp = new TimingStamp(_datetime);
                return true;
            }
            else if (TimeSpan.TryParse(data, out TimeSpan _timeSpan))
            {
                // A text that parses only as a span still fills timingStamp, but the method
                // returns false.
                timingStamp = new TimingStamp(_timeSpan);
                return false;
            }
            else
            {
                // On failure the out value is the zero duration.
                timingStamp = new TimingStamp();
                return false;
            }
        }

        #region 运算符
        /// <summary>
        /// The flag comes from lhs, so subtracting two instants gives an instant-flagged stamp
        /// holding their difference in ticks.
        /// </summary>
        public static TimingStamp operator -(TimingStamp lhs, TimingStamp rhs)
        {
            return new TimingStamp(lhs.tickTime - rhs.tickTime, lhs.isDateTime);
        }
        public static TimingStamp operator -(TimingStamp lhs, DateTime rhs)
        {
            // Stamp minus DateTime is always flagged as a duration, while DateTime minus stamp is
            // flagged as an instant.
            return new TimingStamp(lhs.tickTime - rhs.Ticks, false);
        }
        public static TimingStamp operator -(DateTime lhs, TimingStamp rhs)
        {
            return new TimingStamp(lhs.Ticks - rhs.tickTime, true);
        }
        public static TimingStamp operator -(TimingStamp lhs, TimeSpan rhs)
        {
            return new TimingStamp(lhs.tickTime - rhs.Ticks, lhs.isDateTime);
        }
        public static TimingStamp operator -(TimeSpan lhs, TimingStamp rhs)
        {
            return new TimingStamp(lhs.Ticks - rhs.tickTime, false);
        }

        public static TimingStamp operator +(TimingStamp lhs, TimingStamp rhs)
        {
            // The result is an instant when either side is one.
            return new TimingStamp(lhs.tickTime + rhs.tickTime, lhs.IsDatetime | rhs.isDateTime);
        }
        public static TimingStamp operator +(TimingStamp lhs, DateTime rhs)
        {
            return new TimingStamp(lhs.tickTime + rhs.Ticks, true);
        }
        public static TimingStamp operator +(DateTime lhs, TimingStamp rhs)
        {
            return new TimingStamp(lhs.Ticks + rhs.tickTime, true);
        }
        public static TimingStamp operator +(TimingStamp lhs, TimeSpan rhs)
        {
            return new TimingStamp(lhs.tickTime + rhs.Ticks, lhs.IsDatetime);
        }
        public static TimingStamp operator +(TimeSpan lhs, TimingStamp rhs)
        {
            // Here the flag comes from the stamp on the right.
            return new TimingStamp(lhs.Ticks + rhs.tickTime, rhs.isDateTime);
        }

        public static bool operator >(TimingStamp lhs, double rhs)
        {
            // Both branches compare seconds, which is ticks divided by 10^7: 15,000,000 ticks
            // against 1.2 gives 1.5 > 1.2, which is true.
            if (lhs.isDateTime)
            { return lhs.tickTime / 1e7 > rhs; }
            else
            { return lhs.TimeSpan.TotalSeconds > rhs; }
        }
        public static bool operator >(double lhs, TimingStamp rhs)
        {
            if (rhs.isDateTime)
            { return lhs > rhs.tickTime / 1e7; }
            else
            { return lhs > rhs.TimeSpan.TotalSeconds; }
        }

        public static bool operator <(TimingStamp lhs, double rhs)
        {
            if (lhs.isDateTime)
            { return lhs.tickTime / 1e7 < rhs; }
            else
            { return lhs.TimeSpan.TotalSeconds < rhs; }
        }
        public static bool operator <(double lhs, TimingStamp rhs)
        {
            if (rhs.isDateTime)
            { return lhs < rhs.tickTime / 1e7; }
            else
            { return lhs < rhs.TimeSpan.TotalSeconds; }
        }

        /// <summary>
        /// Comparisons with TimeSpan and DateTime compare raw ticks and ignore the flag.
        /// </summary>
        public static bool operator >(TimingStamp lhs, TimeSpan rhs)
        { return lhs.tickTime > rhs.Ticks; }
        public static bool operator >(TimeSpan lhs, TimingStamp rhs)
        { return lhs.Ticks > rhs.tickTime; }
        public static bool operator <(TimingStamp lhs, TimeSpan rhs)
        { return lhs.tickTime < rhs.Ticks; }
        public static bool operator <(TimeSpan lhs, TimingStamp rhs)
        { return lhs.Ticks < rhs.tickTime; }

        public static bool operator >(TimingStamp lhs, DateTime rhs)
        { return lhs.tickTime > rhs.Ticks; }
        public static bool operator >(DateTime lhs, TimingStamp rhs)
        { return lhs.Ticks > rhs.tickTime; }
        public static bool operator <(TimingStamp lhs, DateTime rhs)
        { return lhs.tickTime < rhs.Ticks; }
        public static bool operator <(DateTime lhs, TimingStamp rhs)
        { return lhs.Ticks < rhs.tickTime; }

        public static explicit operator DateTime(TimingStamp time) => time.Datetime;
        public static explicit operator TimeSpan(TimingStamp time) => time.TimeSpan;
        /// <summary>
        /// Converting back from long yields a duration, so an instant's flag is lost over a round
        /// trip through long.
        /// </summary>
        public static explicit operator long(TimingStamp time) => time.tickTime;
        public static explicit operator TimingStamp(long time) => new TimingStamp(TimeSpan.FromTicks(time));
        /// <summary>
        /// Implicit both ways in seconds, whatever the flag. 1.5 becomes a 15,000,000-tick
        /// duration, and an instant reads as its full tick count in seconds.
        /// </summary>
        public static implicit operator double(TimingStamp time) => time.TimeSpan.TotalSeconds;
        public static implicit operator TimingStamp(double time) => new TimingStamp(TimeSpan.FromSeconds(time));
        #endregion
    }
}
