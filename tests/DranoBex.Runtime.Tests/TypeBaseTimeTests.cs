/*
 * Tests TimingStamp, which holds either a DateTime or a TimeSpan. It covers reading Now,
 * arithmetic whose result kind depends on the operands, conversions to and from seconds and ticks,
 * and the formatted properties. Parsing, the fixed zero and end stamps, and TimeStamp's per-second
 * names follow. The culture is switched to invariant so formatted strings are fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using DranoBex.Runtime.Type.Base;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TypeBaseTimeTests
    {
        [Fact]
        public void NowMovesOnAndADateMinusADateTimeIsASpan()
        {
            var start = TimingStamp.Now;
            Thread.Sleep(30);
            var end = TimingStamp.Now;
            Assert.True(end.Datetime > start.Datetime);
            // Subtracting a DateTime from a date stamp yields a span stamp.
            var waited = end - start.Datetime;
            Assert.True(waited.IsTimeSpan);
            Assert.InRange(waited.TimeSpan.TotalMilliseconds, 20, 5000);
        }

        [Fact]
        public void ArithmeticComparisonsFormatsAndTheZeroDate()
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var ten = new TimingStamp(new DateTime(2024, 1, 1, 10, 0, 0));
                // Stamp minus DateTime gives a span. Stamp minus stamp, however, stays a date
                // stamp whose ticks equal the hour between them.
                var minute = ten - new DateTime(2024, 1, 1, 9, 59, 0);
                Assert.Equal(TimeSpan.FromMinutes(1), minute.TimeSpan);
                var hour = ten - new TimingStamp(new DateTime(2024, 1, 1, 9, 0, 0));
                Assert.True(hour.IsDatetime);
                Assert.Equal(TimeSpan.FromHours(1).Ticks, (long)hour);
                Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0), (ten + TimeSpan.FromHours(2)).Datetime);
                Assert.True((ten + minute).IsDatetime);
                // A DateTime minus a later stamp gives DateTime.MaxValue.
                Assert.Equal(DateTime.MaxValue, (new DateTime(2024, 1, 1) - ten).Datetime);

                // A double converts as seconds into a span. Doubles also compare as seconds, so 60
                // s minus 2 minutes gives -60.
                TimingStamp seconds = 90.5;
                Assert.Equal(TimeSpan.FromSeconds(90.5), seconds.TimeSpan);
                Assert.Equal(90.5, (double)seconds);
                Assert.Equal(-60.0, (double)((TimingStamp)60.0 - TimeSpan.FromMinutes(2)));
                Assert.True(seconds > 90.0 && seconds < 91.0 && 91.0 > seconds);
                Assert.True(seconds > TimeSpan.FromSeconds(90) && seconds < TimeSpan.FromSeconds(91));
                // Against a date stamp, a double counts seconds from DateTime.MinValue: 738885
                // days times 86400, plus 36000 for 10:00, gives 63839700000.
                Assert.True(ten > 63839700000.0 - 1 && ten < 63839700000.0 + 1);
                // A long converts as ticks, so 600000000 ticks of 100 ns make 60 s.
                Assert.Equal(TimeSpan.FromMinutes(1), ((TimingStamp)600000000L).TimeSpan);

                // Span formats use totals for the leading unit, so 1 day 3 h reads as 27 hours,
                // 1625 minutes or 97509 seconds. The hh formats drop whole days and show 03.
                var span = new TimingStamp(new TimeSpan(1, 3, 5, 9, 120));
                Assert.Equal("27:05:09", span.span_hhhhmmss);
                Assert.Equal("1625:09", span.span_mmmmss);
                Assert.Equal("97509", span.span_ssss);
                Assert.Equal("03:05:09:120", span.span_hhmmssfff);
                Assert.Equal("05:09.120", span.span_mmssfff);
                // The auto_ properties choose span or date layout by the stamp's kind.
                Assert.Equal("03:05:09", span.auto_yyyyMMddhhmmss);
                var date = new TimingStamp(new DateTime(2024, 3, 5, 17, 7, 9));
                Assert.Equal("2024-03-05 17:07:09", date.auto_yyyyMMddhhmmss);
                Assert.Equal("03-05 17:07:09", date.date_MMddhhmmss);
                Assert.Equal("07:09", date.auto_mmss);

                Assert.True(TimingStamp.TryParse("2024-03-05 17:07:09", out var parsed));
                Assert.Equal(date.Datetime, parsed.Datetime);
                // A failed parse leaves a zero stamp.
                Assert.False(TimingStamp.TryParse("not a time", out var none));
                Assert.Equal(0L, (long)none);

                Assert.Equal(TimeSpan.Zero, TimingStamp.ZeroTimeSpan.TimeSpan);
                Assert.Equal(0.0, (double)(TimingStamp)0.0);
                Assert.Equal(DateTime.MinValue, TimingStamp.ZeroDatetime.Datetime);
                Assert.Equal(DateTime.MaxValue, TimingStamp.EndDatetime.Datetime);
            }
            finally { CultureInfo.CurrentCulture = previous; }
        }

        class Namer : TimeStamp
        {
            public string Next() => GetUniversalTimeFlagsName();
            public static IEnumerable<string> List(int count) => GetUniversalTimeFlagsNameList(count);
        }

        [Fact]
        public void AutoNamesOfOneSecondDifferAcrossInstancesAndLists()
        {
            Namer a = new Namer(), b = new Namer();
            // Names made within one second differ across instances, repeated calls and lists.
            var names = new List<string> { a.Next(), b.Next(), a.Next() };
            names.AddRange(Namer.List(2));
            Assert.Equal(5, names.Distinct().Count());
            // Instances that named in an earlier second take turns in the next one.
            long second = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            while (DateTimeOffset.UtcNow.ToUnixTimeSeconds() == second) Thread.Sleep(20);
            names.AddRange(new[] { a.Next(), b.Next(), a.Next(), b.Next() });
            Assert.Equal(9, names.Distinct().Count());
        }
    }
}
