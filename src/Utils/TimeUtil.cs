/*
 * Converts DateTime values to and from day counts since 2000-01-01 and Unix seconds, and formats
 * durations as short Chinese strings. Unix and ToDateTime both shift the UTC epoch into the local
 * time zone, so they round-trip local wall-clock times. The long overload of Subtract2000_01_01Day
 * goes through ToDateTime and so counts days in local time. Duration formatting keeps only the
 * largest whole unit from day down to minute, and GetUnitStr turns that into a number plus unit
 * text.
 */
using System;

namespace BraroNia.Services.Accounts.Utils
{
    public static class TimeUtil
    {
        /// <summary>
        /// Day index 0 is 2000-01-01; for example, 31 gives 2000-02-01.
        /// </summary>
        public static DateTime Add2000_01_01Day(this int dayIndex)
        {
            return startDay.AddDays(dayIndex);
        }

        public static int Subtract2000_01_01Day(this DateTime dateTime)
        {
            // Days truncates toward zero, so 2000-01-02 12:00 gives 1 and a moment before
            // 2000-01-01 gives 0.
            return (dateTime - startDay).Days;
        }

        public static int Subtract2000_01_01Day(this long dateTime)
        {
            return (dateTime.ToDateTime() - startDay).Days;
        }

        #region dateTime用法

        public static bool AtNight(DateTime dateTime)
        {
            // True from 22:00 through 07:59 of the given time's clock.
            return dateTime.Hour >= 22 || dateTime.Hour < 8;
        }

        /// <summary>
        /// The epoch is moved into local time, so dateTime is read as a local wall-clock time
        /// whatever its Kind. In UTC+8, 1970-01-01 08:00 gives 0. Integer division drops partial
        /// seconds.
        /// </summary>
        public static long Unix(this DateTime dateTime)
        {
            var localEpoch = TimeZoneInfo.ConvertTime(unixEpoch, TimeZoneInfo.Local);
            return (dateTime - localEpoch).Ticks / TimeSpan.TicksPerSecond;
        }

        public static DateTime ToDateTime(this long unixSeconds)
        {
            var localEpoch = TimeZoneInfo.ConvertTime(unixEpoch, TimeZoneInfo.Local);
            // The result is a local time and is the inverse of Unix.
            return localEpoch.AddSeconds(unixSeconds);
        }

        #endregion

        #region 时间戳带时间单位，保留一位

        public static (TimeUnit, int) GetTimeMaxUnitFromDay2Minute(int resetSeconds)
        {
            return GetTimeMaxUnitFromDay2Minute(TimeSpan.FromSeconds(resetSeconds));
        }

        public static string GetTimeMaxUnitFromDay2MinuteStr(long resetSeconds)
        {
            return GetUnitStr(GetTimeMaxUnitFromDay2Minute(TimeSpan.FromSeconds(resetSeconds)));
        }

        /// <summary>
        /// The "0" format rounds the year count, so 1000 days (2.74 years) becomes "3".
        /// </summary>
        public static string ToReadableAgeString(this TimeSpan span)
        {
            return string.Format("{0:0}", span.Days / 365.25);
        }

        public static string ToReadableString(this TimeSpan span)
        {
            // Rounds the minutes up when more than 30 seconds are left, but only when minutes are
            // above 0; a 60th minute carries into the hours. Seconds show only when days, hours and
            // minutes are all zero.
            var roundUpMinute = span.Minutes > 0 && span.Seconds > 30;
            span += TimeSpan.FromMinutes(roundUpMinute ? 1 : 0);
            // Lower units are dropped. For example, 1 h 0 min 45 s gets no round-up because
            // minutes are 0, and it prints only the hour part.
            string formatted = string.Format("{0}{1}{2}",
                span.Duration().Days > 0 ? $"{span.Days}天" : string.Empty,
                span.Duration().Hours > 0 ? $"{span.Hours}小时" : string.Empty,
                span.Duration().Minutes > 0 ? $"{span.Minutes}分钟" : string.Empty);
            if (string.IsNullOrEmpty(formatted))
            {
                formatted = $"{span.Seconds}秒";
            }

            return formatted;
        }

        public static DateTime StartOfDay(this DateTime theDate)
        {
            return theDate.Date;
        }

        /// <summary>
        /// The last tick of the day, 23:59:59.9999999, so a range check can use &lt;= EndOfDay.
        /// </summary>
        public static DateTime EndOfDay(this DateTime theDate)
        {
            var newTime = theDate.Date;
            newTime = newTime.AddDays(1);
            return newTime.AddTicks(-1);
        }

        /// <summary>
        /// Picks the largest non-zero unit and drops the rest. 1 day 23 h gives (Day, 1), 90 s
        /// gives (Minute, 1), and 30 s falls back to (Minute, 1). Zero or negative gives (Invalid,
        /// 0).
        /// </summary>
        public static (TimeUnit, int) GetTimeMaxUnitFromDay2Minute(TimeSpan timeSpan)
        {
            TimeUnit unit;
            var num = 0;
            if (timeSpan.TotalDays > 0)
            {
                if (timeSpan.Days > 0)
                {
                    num = Math.Max(1, timeSpan.Days);
                    unit = TimeUnit.Day;
                }
                else if (timeSpan.Hours > 0)
                {
                    num = Math.Max(1, timeSpan.Hours);
                    unit = TimeUnit.Hour;
                }
                else if (timeSpan.Minutes > 0)
                {
                    num = Math.Max(1, timeSpan.Minutes);
                    unit = TimeUnit.Minute;
                }
                else
                {
                    num = 1;
                    unit = TimeUnit.Minute;
                }
            }
            else
            {
                unit = TimeUnit.Invalid;
            }

            return (unit, num);
        }

        public static string GetUnitStr((TimeUnit, int) unitAndCount)
        {
            string unit;
            switch (unitAndCount.Item1)
            {
                case TimeUnit.Year:
                    unit = "年";
                    break;
                case TimeUnit.Month:
                    unit = "月";
                    break;
                case TimeUnit.Day:
                    unit = "日";
                    break;
                case TimeUnit.Hour:
                    unit = "小时";
                    break;
                case TimeUnit.Minute:
                    unit = "分钟";
                    break;
                case TimeUnit.Second:
                    unit = "秒";
                    break;
                case TimeUnit.Millsecond:
                    unit = "毫秒";
                    break;
                // Invalid and any other unlisted unit fall back to minutes, so (Invalid, 0) prints
                // "0分钟".
                default:
                    unit = "分钟";
                    break;
            }

            return string.Format("{0}{1}", unitAndCount.Item2, unit);
        }

        #endregion

        //2000/1/1的DateTime
        private static readonly DateTime startDay = new DateTime(2000, 1, 1);
        /// <summary>
        /// Marked UTC so TimeZoneInfo.ConvertTime shifts it into local time in Unix and ToDateTime.
        /// </summary>
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
