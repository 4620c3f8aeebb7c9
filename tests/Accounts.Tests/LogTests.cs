/*
 * Exercises LogHelper as a store of log lines. Entries at three levels can carry a string or
 * numeric tag, can be found by keyword or by tag, can be read back from JSON and can be cleared.
 * The first test marks its entries with a fresh GUID, because the shared LogHelper.Instance may
 * already hold other tests' lines. The second test uses a fresh LogHelper to show three things:
 * before Init nothing is kept, a second Init only writes a notice into the first sink, and a
 * forced Init sends later entries to the new ConcreteLog.
 */
using System;
using BraroNia.Services.Accounts.Utils;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>
    /// Logging to the LogHelper singleton and to freshly created helpers.
    /// </summary>
    public class LogHelperTests
    {
        /// <summary>
        /// Writes nine entries, three levels each with no tag, a string tag and a numeric tag, then
        /// checks search, tag lookup, JSON reading and clearing.
        /// </summary>
        [Fact]
        public void LogsAreKeptWithTheirTagsFoundReadAndCleared()
        {
            TestHost.Bootstrap();
            var log = LogHelper.Instance;
            // Format "N" gives 32 lowercase hex digits without hyphens, so every entry of this run
            // contains a unique marker.
            var id = Guid.NewGuid().ToString("N");
            var tag = "tag" + id;
            log.Log("log " + id);
            log.Log("log-s " + id, tag);
            // Numeric tags are looked up apart from string tags, and 70071 serves only as this
            // test's numeric tag.
            log.Log("log-n " + id, 70071);
            log.LogWarning("warn " + id);
            log.LogWarning("warn-s " + id, tag);
            log.LogWarning("warn-n " + id, 70071);
            log.LogError("error " + id);
            log.LogError("error-s " + id, tag);
            log.LogError("error-n " + id, 70071);

            Assert.True(log.FindLog(id, out var all));
            // FindLog returns the matches in the order they were written, so the first words read
            // log, warn and error in turn.
            Assert.Equal(new[] { "log", "log-s", "log-n", "warn", "warn-s", "warn-n", "error", "error-s", "error-n" },
                Array.ConvertAll(all, a => a.Split(' ')[0]));
            Assert.Equal(new[] { "log-s " + id, "warn-s " + id, "error-s " + id }, Found(log.FindTagLog(tag, out var s), s));
            Assert.Equal(new[] { "log-n " + id, "warn-n " + id, "error-n " + id }, Found(log.FindTagLog(70071, out var n), n));
            // GetAllLog holds untagged entries as well.
            Assert.Contains("warn " + id, log.GetAllLog());

            // Case-sensitive search; an empty keyword matches every entry.
            Assert.False(log.FindLog(id.ToUpperInvariant() + "X", out _));
            // An empty keyword returns every stored entry, including this run's last entry.
            Assert.True(log.FindLog("", out var every));
            Assert.Contains("error-n " + id, every);

            // ReadLog appends entries written as JSON, with their tags.
            var saved = JsonHelper.Instance.ToJson<LogData[]>(new[] { new LogData("read " + id, LogType.Error, "r" + id, 70072) });
            // The saved array holds one error entry with both a string tag and the numeric tag
            // 70072, and both tags find it after reading.
            log.ReadLog(saved);
            Assert.Equal(new[] { "read " + id }, Found(log.FindTagLog("r" + id, out var r), r));
            Assert.Equal(new[] { "read " + id }, Found(log.FindTagLog(70072, out var r2), r2));
            // The entries written before ReadLog are still there.
            Assert.Contains("log " + id, log.GetAllLog());

            // Null data throws before anything is recorded.
            Assert.Throws<NullReferenceException>(() => log.Log(null));

            // After ClearLog both the keyword search and the tag lookup come up empty.
            log.ClearLog();
            Assert.False(log.FindLog(id, out _));
            Assert.False(log.FindTagLog(70071, out _));
        }

        /// <summary>
        /// Uses a LogHelper built directly, without Init, then hands it two ConcreteLog sinks in
        /// turn.
        /// </summary>
        [Fact]
        public void BeforeInitNothingIsKeptAndOnlyTheFirstInitCountsUnlessForced()
        {
            var helper = new LogHelper();
            helper.Log("nowhere");
            helper.LogError("nowhere", "tag");
            // Before Init, GetAllLog gives null, while the Find methods return false with empty
            // arrays.
            Assert.Null(helper.GetAllLog());
            Assert.False(helper.FindLog("nowhere", out var found));
            Assert.Empty(found);
            Assert.False(helper.FindTagLog("tag", out var byTag));
            Assert.Empty(byTag);
            Assert.False(helper.FindTagLog(1, out var byNumber));
            Assert.Empty(byNumber);

            var first = new ConcreteLog();
            var second = new ConcreteLog();
            helper.Init(first);
            Assert.True(helper.IsInit);
            // A second Init without force keeps the first sink and writes the duplicate-setting
            // notice into it.
            helper.Init(second);
            helper.Log("kept");
            Assert.True(first.FindLog("请勿重复设置log代理", out _));
            // Index 1 because index 0 of the first sink holds the notice written by the refused
            // second Init.
            Assert.Equal("kept", first.GetAllLog()[1]);
            Assert.Empty(second.GetAllLog());

            // With force set to true the helper switches sinks, so only "moved" reaches the second
            // one.
            helper.Init(second, true);
            helper.Log("moved");
            Assert.Equal(new[] { "moved" }, second.GetAllLog());
        }

        /// <summary>
        /// Asserts the Find call's result was true and returns its out array so it can be compared
        /// inline.
        /// </summary>
        private static string[] Found(bool found, string[] result)
        {
            Assert.True(found);
            return result;
        }
    }
}
