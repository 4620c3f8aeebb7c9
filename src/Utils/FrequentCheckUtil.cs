/*
 * Decides for each tag whether an action repeats too fast and how long to block it.
 * FreshFreezeTime must run for a tag before CheckFrequent or GetFreezeTime, because both index the
 * config and freeze dictionaries directly and throw KeyNotFoundException otherwise. CheckFrequent
 * appends the current time, trims and saves the list through DataHelper, and splits it into
 * windows with Throttle. On a burst it keeps only the latest times and raises the freeze time. In
 * both outcomes it stores the unfreeze moment that GetUnFreezeTime reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroNia.Services.Accounts.Utils
{
    public static class FrequentCheckUtil
    {
        /// <summary>
        /// Click times per tag, loaded from saved data on first use and then kept in memory; the
        /// lists are shared with callers of GetDateCache.
        /// </summary>
        private static Dictionary<string, List<DateTime>>           clickData                = new Dictionary<string, List<DateTime>>();
        private static Dictionary<string, FrequentCheckConfig>      FrequentCheckConfigDic   = new Dictionary<string, FrequentCheckConfig>();
        /// <summary>
        /// Current freeze length in seconds per tag. It starts at the configured FreezeTime, grows
        /// by FreezeTimeIncrement on each lock, and goes back to the base value when
        /// FreshFreezeTime runs again.
        /// </summary>
        private static Dictionary<string, float>                    FreezeTimeDic            = new Dictionary<string, float>();
        private static Dictionary<string, DateTime>                 UnFreezeTimeDic          = new Dictionary<string, DateTime>();
        public struct FrequentCheckConfig
        {
            public float FreezeTime;
            public float FreezeTimeIncrement;
            public int ThrottleMillSeconds;
            /// <summary>
            /// A lock needs strictly more clicks than this in one window; with 3, the fourth click
            /// inside the window locks.
            /// </summary>
            public int CheckLockCount;
            public int CacheCount;
        }

        //从Prefs加载，需要进行反序列化，返回新的List
        private static List<DateTime> LoadCache(string tag)
        {
            // Stored under the key prefix plus the tag, so each tag keeps its own history across
            // sessions.
            string stringDateTime = DataHelper.Instance.GetString("FrequentCheckCache_" + tag, "");
            LogHelper.Instance.Log($"{tag} cache is {stringDateTime}");
            //从Prefs中读取，需要将数组转换
            if (!string.IsNullOrEmpty(stringDateTime))
            {
                return JsonHelper.Instance.ParseJson<List<DateTime>>(stringDateTime);
            }
            else
            {
                return new List<DateTime>();
            }
        }
        //保存去Prefs,需要序列化
        private static void SaveCache(string tag, List<DateTime> data)
        {
            var stringData  = JsonHelper.Instance.ToJson<List<DateTime>>(data);
            DataHelper.Instance.SetString("FrequentCheckCache_" + tag, stringData);
        }
        //增加记录
        public static List<DateTime> AddDateCache(string tag, DateTime dateTime)
        {
            // The returned list is the cached instance, so adding to it here also updates
            // clickData.
            List<DateTime> dateTimes = GetDateCache(tag);
            dateTimes.Add(dateTime);
            LogHelper.Instance.Log($"clickData  {string.Join(",",dateTimes)}, add value is-{dateTime}");
            return dateTimes;
        }

        //获取缓存的List
        public static List<DateTime> GetDateCache(string tag)
        {
            if (!clickData.TryGetValue(tag, out List<DateTime> dateTimes))
            {
                dateTimes = LoadCache(tag);
                clickData.Add(tag, dateTimes);
            }
            return dateTimes;
        }
        //裁剪缓存
        private static void TrimDateCache(List<DateTime> data, int cacheCount)
        {
            // Trims only once the list exceeds twice cacheCount, then keeps the newest cacheCount;
            // e.g. cacheCount 5 keeps 11 entries down to 5. A zero or negative count trims any
            // non-empty list.
            if (data.Count > Math.Max(0, cacheCount * 2))
            {
                var datas = data.TakeLast(cacheCount).ToArray();
                data.Clear();
                data.AddRange(datas);
            }
        }
        //检测方法
        public static (bool, float) CheckFrequent(string tag)
        {
            //记录数据
            var clickTimes = AddDateCache(tag, DateTime.Now);
            TrimDateCache(clickTimes, FrequentCheckConfigDic[tag].CacheCount);
            SaveCache(tag, clickTimes);
            //用节流时间的值来分割数组
            int[] throttleData = clickTimes.Throttle(FrequentCheckConfigDic[tag].ThrottleMillSeconds).Select(a => a.Count)
                .ToArray();
            LogHelper.Instance.Log($"{tag} throttleData is {string.Join(" ", throttleData)}");
            //有连续的大于检测值的数据,比如频繁点击窗口1秒内3次
            if (throttleData.Any(a => a > FrequentCheckConfigDic[tag].CheckLockCount))
            {
                // Keeps exactly CheckLockCount times, which alone cannot exceed the threshold, so
                // only new clicks can trigger the next lock. For example, with a 1000 ms window
                // and a count of 2, clicks at 0, 400, 900 and 1500 ms give groups of 3 and 1; that
                // locks and keeps 900 and 1500. A click at 1600 then forms a group of 3 and locks
                // again.
                var saveData = clickTimes.TakeLast(FrequentCheckConfigDic[tag].CheckLockCount).ToArray();
                //清空缓存
                clickTimes.Clear();
                clickTimes.AddRange(saveData);
                SaveCache(tag, clickTimes);
                LogHelper.Instance.Log($"{tag} saveData is {string.Join(" ", clickTimes)}");
                // Returns the freeze time before this lock's increase, then grows it; e.g.
                // FreezeTime 2 and FreezeTimeIncrement 3 give 2, 5, 8 seconds on repeated locks.
                var freezeTime = GetFreezeTime(tag, true);
                UnFreezeTimeDic[tag]      = DateTime.Now.AddSeconds(freezeTime);
                return (true, freezeTime);
            }
            else
            {
                // The unfreeze time is set even when no lock happens, to now plus the current
                // freeze length, without raising it.
                UnFreezeTimeDic[tag]      = DateTime.Now.AddSeconds(GetFreezeTime(tag));
                return (false, 0);
            }
        }
        /// <summary>
        /// The flag only means CheckFrequent has run for this tag, not that the tag is locked;
        /// compare the time with now for that. On a miss the time is default, DateTime.MinValue.
        /// </summary>
        public static (bool isFrequent, DateTime unFreezeTime) GetUnFreezeTime(string tag)
        {
            if (UnFreezeTimeDic.TryGetValue(tag,out DateTime dateTime))
            {
                return(true, dateTime);
            }
            return (false, dateTime);
        }
        public static float GetFreezeTime(string tag, bool increaseFreezeTime = false)
        {
            float freezeTime = FreezeTimeDic[tag];
            if (increaseFreezeTime)
            {
                FreezeTimeDic[tag] += FrequentCheckConfigDic[tag].FreezeTimeIncrement;
            }
            return freezeTime;
        }
        public static void FreshFreezeTime(string tag,float freezeTime, float freezeTimeIncrement, int millSeconds,
            int checkLockCount, int cache)
        {
            FrequentCheckConfigDic[tag] = new FrequentCheckConfig()
            {
                FreezeTime              = freezeTime,
                FreezeTimeIncrement     = freezeTimeIncrement,
                ThrottleMillSeconds     = millSeconds,
                CheckLockCount          = checkLockCount,
                CacheCount              = cache,
            };
            FreezeTimeDic[tag]          = freezeTime;
        }
        //进行分割
        public static List<List<DateTime>> Throttle(this List<DateTime> dateTimes, int millisecond)
        {
            var groups = new List<List<DateTime>>();
            var currentGroup = new List<DateTime>();
            foreach (var d in dateTimes)
            {
                if (currentGroup.Count == 0)
                {
                    currentGroup.Add(d);
                }
                else if ((d - currentGroup[0]).TotalMilliseconds <= millisecond)
                {
                    currentGroup.Add(d);
                }
                else
                {
                    // Copied because currentGroup is cleared and reused for the next window.
                    groups.Add(new List<DateTime>(currentGroup));
                    currentGroup.Clear();
                    currentGroup.Add(d);
                }
            }

            // The final group is always added, so an empty input yields one empty group with a
            // count of 0.
            groups.Add(new List<DateTime>(currentGroup));
            return groups;
        }
        //进行分割
        public static List<List<long>> Throttle(this List<long> unixLongData, int millisecond)
        {
            return unixLongData.Select(a => TimeUtil.ToDateTime(a)).ToList()
                .Throttle(millisecond)
                .Select(a => a.Select(x => TimeUtil.Unix(x)).ToList()).ToList();
        }
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            // An N larger than the count returns everything; an N of zero or less returns nothing.
            return source.Skip(Math.Max(0, source.Count() - N));
        }
    }
}
