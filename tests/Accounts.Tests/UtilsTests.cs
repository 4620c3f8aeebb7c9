/*
 * Tests for the accounts SDK's helpers: day counts from 2000-01-01 and Unix seconds, readable time
 * spans, the static EventSystem and ViewManager, the FrequentCheckUtil throttle, account-format
 * checks, mail-site lookup and localized texts. Tests that need the SDK's prefs, JSON helper,
 * localization or UI facade call TestHost.Bootstrap first. EventSystem and ViewManager keep their
 * listeners and views in statics shared by every test, so each test that adds to them takes them
 * out again, in a finally block where a failed assert could skip the cleanup. Throttle tests use
 * fresh GUID tags, so no two tests share history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using Xunit;

namespace Accounts.Tests
{
    public class TimeUtilTests
    {
        [Fact]
        public void DaysUnixSecondsSpansAndUnits()
        {
            // 2000 is a leap year, so 366 days after 2000-01-01 lands exactly on 2001-01-01.
            Assert.Equal(new DateTime(2001, 1, 1), 366.Add2000_01_01Day());
            // The time of day is dropped: 13:00 on 2001-01-01 still counts as day 366.
            Assert.Equal(366, new DateTime(2001, 1, 1, 13, 0, 0).Subtract2000_01_01Day());
            var moment = new DateTime(2024, 5, 6, 7, 8, 9);
            var unix = moment.Unix();
            // The moment has whole seconds only, so the trip through Unix seconds gives back an
            // equal DateTime.
            Assert.Equal(moment, unix.ToDateTime());
            Assert.Equal(moment.Subtract2000_01_01Day(), unix.Subtract2000_01_01Day());
            // Consecutive midnights are 86400 apart, so Unix() counts seconds.
            Assert.Equal(86400, new DateTime(2000, 1, 2).Unix() - new DateTime(2000, 1, 1).Unix());
            // 1 d 2 h 3 min 40 s: the 40 seconds are past 30, so minutes round from 3 up to 4, and
            // the seconds are not shown.
            Assert.Equal("1天2小时4分钟", new TimeSpan(1, 2, 3, 40).ToReadableString());
            // 3652 days, about ten years, read as the bare number "10" with no unit.
            Assert.Equal("10", TimeSpan.FromDays(3652).ToReadableAgeString());
            Assert.Equal(new DateTime(2024, 5, 6), moment.StartOfDay());
            // EndOfDay is the last tick before the next midnight, not the midnight itself.
            Assert.Equal(new DateTime(2024, 5, 7).AddTicks(-1), moment.EndOfDay());
            // The argument is in seconds: 90000 s is 25 hours, so the largest whole unit is Day
            // with count 1.
            Assert.Equal((TimeUnit.Day, 1), TimeUtil.GetTimeMaxUnitFromDay2Minute(90000));
            Assert.Equal("2小时", TimeUtil.GetUnitStr(TimeUtil.GetTimeMaxUnitFromDay2Minute(7200)));
            Assert.Equal("1日", TimeUtil.GetTimeMaxUnitFromDay2MinuteStr(90000));
        }

        [Fact]
        public void RoundingTruncationAndEmptySpans()
        {
            // Days truncate toward zero, so the day before 2000-01-01 still gives 0.
            Assert.Equal(0, new DateTime(1999, 12, 31, 12, 0, 0).Subtract2000_01_01Day());
            // Minutes round up past 30 seconds; seconds show only when nothing larger does.
            Assert.Equal("5分钟", new TimeSpan(0, 0, 5, 30).ToReadableString());
            // Two days and 50 seconds read as two days only; the seconds do not add a minute here.
            Assert.Equal("2天", new TimeSpan(2, 0, 0, 50).ToReadableString());
            Assert.Equal("45秒", TimeSpan.FromSeconds(45).ToReadableString());
            // The largest unit wins; under a minute counts as one minute; no span is Invalid.
            Assert.Equal((TimeUnit.Hour, 2), TimeUtil.GetTimeMaxUnitFromDay2Minute(7200 + 59 * 60));
            // 150 s is 2.5 minutes and truncates to 2.
            Assert.Equal((TimeUnit.Minute, 2), TimeUtil.GetTimeMaxUnitFromDay2Minute(150));
            // 30 s, under a minute, still gives one minute.
            Assert.Equal((TimeUnit.Minute, 1), TimeUtil.GetTimeMaxUnitFromDay2Minute(30));
            Assert.Equal((TimeUnit.Invalid, 0), TimeUtil.GetTimeMaxUnitFromDay2Minute(0));
            Assert.Equal((TimeUnit.Invalid, 0), TimeUtil.GetTimeMaxUnitFromDay2Minute(-5));
            // The Invalid pair still formats, as zero minutes.
            Assert.Equal("0分钟", TimeUtil.GetUnitStr((TimeUnit.Invalid, 0)));
            Assert.Equal("3年", TimeUtil.GetUnitStr((TimeUnit.Year, 3)));
        }
    }

    public class EventSystemTests
    {
        /// <summary>
        /// Numbered from 7100, so each member is its own event key; Checked is 7107.
        /// </summary>
        private enum TestEvent
        {
            Zero = 7100, One, Two, Three, Four, Five, Six, Checked,
        }

        /// <summary>A game's own events, numbered like NewUIEventEnum (OpenLoginView is 3).</summary>
        private enum GameEvent
        {
            Paused = 3,
        }

        /// <summary>
        /// Queues main-thread work instead of running it, so a test can see that delivery waits for
        /// the loom; async work runs inline.
        /// </summary>
        private class QueueLoom : ILoom
        {
            public readonly Queue<Action> Queued = new Queue<Action>();
            public void RunOnMainThread(Action action, float delayTime = 0f) => Queued.Enqueue(action);
            public void RunAsyncThread(Action action) => action();
        }

        [Fact]
        public void ListenersOfZeroToSixArgumentsHearBroadcastsUntilRemoved()
        {
            var heard = new List<string>();
            Action a0 = () => heard.Add("0");
            Action<int> a1 = a => heard.Add("1:" + a);
            Action<int> a1b = a => heard.Add("1b:" + a);
            Action<int, string> a2 = (a, b) => heard.Add("2:" + a + b);
            Action<int, int, int> a3 = (a, b, c) => heard.Add("3:" + (a + b + c));
            Action<int, int, int, int> a4 = (a, b, c, d) => heard.Add("4:" + (a + b + c + d));
            Action<int, int, int, int, int> a5 = (a, b, c, d, e) => heard.Add("5:" + (a + b + c + d + e));
            Action<int, int, int, int, int, int> a6 = (a, b, c, d, e, f) => heard.Add("6:" + (a + b + c + d + e + f));
            EventSystem.AddListener(TestEvent.Zero, a0);
            EventSystem.AddListener(TestEvent.One, a1);
            // Two listeners on one event both run, in the order they were added.
            EventSystem.AddListener(TestEvent.One, a1b);
            EventSystem.AddListener(TestEvent.Two, a2);
            EventSystem.AddListener(TestEvent.Three, a3);
            EventSystem.AddListener(TestEvent.Four, a4);
            EventSystem.AddListener(TestEvent.Five, a5);
            EventSystem.AddListener(TestEvent.Six, a6);

            // Broadcasts each event with as many arguments as its listener takes; the sums in the
            // expected strings follow from the ones passed.
            void BroadcastAll()
            {
                EventSystem.Broadcast(TestEvent.Zero);
                EventSystem.Broadcast(TestEvent.One, 1);
                EventSystem.Broadcast(TestEvent.Two, 2, "b");
                EventSystem.Broadcast(TestEvent.Three, 1, 1, 1);
                EventSystem.Broadcast(TestEvent.Four, 1, 1, 1, 1);
                EventSystem.Broadcast(TestEvent.Five, 1, 1, 1, 1, 1);
                EventSystem.Broadcast(TestEvent.Six, 1, 1, 1, 1, 1, 1);
            }

            BroadcastAll();
            Assert.Equal(new[] { "0", "1:1", "1b:1", "2:2b", "3:3", "4:4", "5:5", "6:6" }, heard);

            // a1b stays registered: removing one delegate leaves the event's other listener in
            // place.
            EventSystem.RemoveListener(TestEvent.Zero, a0);
            EventSystem.RemoveListener(TestEvent.One, a1);
            EventSystem.RemoveListener(TestEvent.Two, a2);
            EventSystem.RemoveListener(TestEvent.Three, a3);
            EventSystem.RemoveListener(TestEvent.Four, a4);
            EventSystem.RemoveListener(TestEvent.Five, a5);
            EventSystem.RemoveListener(TestEvent.Six, a6);
            heard.Clear();
            BroadcastAll();
            Assert.Equal(new[] { "1b:1" }, heard);
            // Last listener removed, so no later test hears TestEvent.One.
            EventSystem.RemoveListener(TestEvent.One, a1b);
        }

        [Fact]
        public void AnotherEnumWithTheNumberOfAnSdkEventKeepsItsOwnListeners()
        {
            // Bootstrap and the facade register the SDK's own listeners, including one for number
            // 3; the game's handler is still called exactly once, so the two enum types do not
            // share a key.
            TestHost.Bootstrap();
            AccountSdkUIFacade.GetAccountSdkUIFacade();
            var heard = 0;
            Action handler = () => heard++;
            EventSystem.AddListener(GameEvent.Paused, handler);
            EventSystem.Broadcast(GameEvent.Paused);
            EventSystem.RemoveListener(GameEvent.Paused, handler);
            Assert.Equal(1, heard);
        }

        [Fact]
        public void SignaturesAreCheckedAndMainThreadCallsNeedALoom()
        {
            var heard = new List<int>();
            Action<int> handler = a => heard.Add(a);
            // EventSystem.loom is static; it is saved here and restored in finally for later
            // tests.
            var before = EventSystem.loom;
            EventSystem.AddListener(TestEvent.Checked, handler);
            try
            {
                // The event already has an int listener, so adding or removing one with another
                // parameter type throws ListenerException.
                Assert.Throws<EventSystem.ListenerException>(() => EventSystem.AddListener<long>(TestEvent.Checked, a => { }));
                Assert.Throws<EventSystem.ListenerException>(() => EventSystem.RemoveListener<string>(TestEvent.Checked, a => { }));
                // A broadcast whose argument type or count differs from the listener's throws
                // BroadcastException.
                Assert.Throws<EventSystem.BroadcastException>(() => EventSystem.Broadcast(TestEvent.Checked, "text"));
                Assert.Throws<EventSystem.BroadcastException>(() => EventSystem.Broadcast(TestEvent.Checked));

                EventSystem.loom = null;
                // The trailing true asks for delivery on the main thread; with no loom set this
                // throws LoomException.
                Assert.Throws<EventSystem.LoomException>(() => EventSystem.Broadcast(TestEvent.Checked, 1, true));
                var loom = new QueueLoom();
                EventSystem.loom = loom;
                // With a loom the handler is only queued; heard stays empty until the queued
                // action runs and delivers 5.
                EventSystem.Broadcast(TestEvent.Checked, 5, true);
                Assert.Empty(heard);
                loom.Queued.Dequeue()();
                Assert.Equal(new[] { 5 }, heard);
            }
            finally
            {
                EventSystem.loom = before;
                EventSystem.RemoveListener(TestEvent.Checked, handler);
            }

            // With its last listener gone the event is unknown: broadcasts do nothing, removes throw.
            EventSystem.Broadcast(TestEvent.Checked, "text");
            Assert.Throws<EventSystem.ListenerException>(() => EventSystem.RemoveListener(TestEvent.Checked, handler));
        }
    }

    public class ViewManagerTests
    {
        /// <summary>
        /// Records its name on every OnEvent and returns the handler's verdict, so seen shows which
        /// views were asked and in what order.
        /// </summary>
        private class View : IView
        {
            private readonly string name;
            private readonly List<string> seen;
            private readonly Func<NavigationEvent, bool> handle;
            public View(string name, List<string> seen, Func<NavigationEvent, bool> handle) => (this.name, this.seen, this.handle) = (name, seen, handle);
            public bool Active { get; set; }
            public void ShowView(params object[] objects) { }
            public void HideView(params object[] objects) { }
            public bool OnEvent(NavigationEvent navigationEvent)
            {
                seen.Add(name);
                return handle(navigationEvent);
            }
        }

        [Fact]
        public void ViewsStackNewestFirstAndTheTopViewTakesTheEvent()
        {
            var seen = new List<string>();
            var a = new View("a", seen, e => true);
            var b = new View("b", seen, e => e == NavigationEvent.Back);
            ViewManager.PushView(a);
            ViewManager.PushView(b);
            // The same view may be pushed more than once; the stack is a, b, a with a on top.
            ViewManager.PushView(a);
            Assert.Same(a, ViewManager.PeekView());
            Assert.Same(a, ViewManager.PopView());
            Assert.Same(b, ViewManager.PeekView());
            // b takes Back, so the event stops there and the a below it is never asked.
            Assert.True(ViewManager.RunNavigationEvent(NavigationEvent.Back));
            Assert.Equal(new[] { "b" }, seen);

            // RemoveView takes out every entry of the view and keeps the others' order.
            var c = new View("c", seen, e => false);
            ViewManager.PushView(c);
            ViewManager.PushView(a);
            ViewManager.RemoveView(a);
            // Both entries of a are gone, so c comes off first, then b.
            Assert.Same(c, ViewManager.PopView());
            Assert.Same(b, ViewManager.PopView());
            // On an empty stack, PeekView throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ViewManager.PeekView());
        }

        [Fact]
        public void ThrowingViewsAreSkippedAndPersistentViewsComeLastInOrder()
        {
            var seen = new List<string>();
            var open = new View("open", seen, e => e == NavigationEvent.Back);
            // This view's exception is caught, and the next view down is asked.
            var throwing = new View("throwing", seen, e => throw new InvalidOperationException("broken view"));
            var first = new View("first", seen, e => e == NavigationEvent.Home);
            var second = new View("second", seen, e => true);
            ViewManager.PushView(open);
            ViewManager.PushView(throwing);
            ViewManager.AddPersistView(first);
            ViewManager.AddPersistView(first);
            ViewManager.AddPersistView(second);
            try
            {
                Assert.True(ViewManager.ExistPersistView(first));
                Assert.True(ViewManager.RunNavigationEvent(NavigationEvent.Back));
                // open takes Back, so no persistent view is asked.
                Assert.Equal(new[] { "throwing", "open" }, seen);
                seen.Clear();
                Assert.True(ViewManager.RunNavigationEvent(NavigationEvent.Home));
                // Both stack views decline Home, then the persistent views are asked in the order
                // they were added, and first accepts.
                Assert.Equal(new[] { "throwing", "open", "first" }, seen);
                seen.Clear();
                Assert.True(ViewManager.RunNavigationEvent(NavigationEvent.Click));
                // Every view but second declines Click; first appears once despite the double add.
                Assert.Equal(new[] { "throwing", "open", "first", "second" }, seen);

                ViewManager.RemovePersistView(second);
                Assert.False(ViewManager.ExistPersistView(second));
                // With second gone nobody takes Click, and RunNavigationEvent returns false.
                Assert.False(ViewManager.RunNavigationEvent(NavigationEvent.Click));
            }
            finally
            {
                // Takes the views out of the static stack and list, even after a failed assert.
                ViewManager.RemoveView(open);
                ViewManager.RemoveView(throwing);
                ViewManager.RemovePersistView(first);
                ViewManager.RemovePersistView(second);
            }
        }
    }

    public class FrequentCheckUtilTests
    {
        [Fact]
        public void AThirdCheckInTheWindowLocksAndEachLockFreezesLonger()
        {
            TestHost.Bootstrap();
            var tag = "tag" + Guid.NewGuid().ToString("N");
            Assert.False(FrequentCheckUtil.GetUnFreezeTime(tag).isFrequent);
            // With these arguments the freeze starts at 2 s and grows by 3 s per lock (2, 5, 8,
            // then 11), and a third check within 5000 ms locks.
            FrequentCheckUtil.FreshFreezeTime(tag, 2f, 3f, 5000, 2, 6);

            var start = DateTime.Now;
            // The first check is not frequent and reports no wait.
            Assert.Equal((false, 0f), FrequentCheckUtil.CheckFrequent(tag));
            // Every check moves the unfreeze time to now plus the current freeze time.
            var (known, unFreeze) = FrequentCheckUtil.GetUnFreezeTime(tag);
            Assert.True(known);
            // The bounds allow for the time that passed between start and the check.
            Assert.InRange(unFreeze, start.AddSeconds(2), DateTime.Now.AddSeconds(2));
            Assert.Equal((false, 0f), FrequentCheckUtil.CheckFrequent(tag));
            // The third check in the window locks and reports the current freeze of 2 s.
            Assert.Equal((true, 2f), FrequentCheckUtil.CheckFrequent(tag));
            // Each further check stays locked and reports a freeze grown by 3: 5 s, then 8 s.
            Assert.Equal((true, 5f), FrequentCheckUtil.CheckFrequent(tag));
            start = DateTime.Now;
            Assert.Equal((true, 8f), FrequentCheckUtil.CheckFrequent(tag));
            Assert.InRange(FrequentCheckUtil.GetUnFreezeTime(tag).unFreezeTime, start.AddSeconds(8), DateTime.Now.AddSeconds(8));
            // After the lock at 8 s, the next freeze is already 11 s.
            Assert.Equal(11f, FrequentCheckUtil.GetFreezeTime(tag));

            // A lock keeps the newest CheckLockCount checks, in memory and in the prefs.
            Assert.Equal(2, FrequentCheckUtil.GetDateCache(tag).Count);
            // The prefs key is "FrequentCheckCache_" plus the tag, holding the same DateTime list
            // as JSON.
            var stored = DataHelper.Instance.GetString("FrequentCheckCache_" + tag, "");
            Assert.Equal(FrequentCheckUtil.GetDateCache(tag), JsonHelper.Instance.ParseJson<List<DateTime>>(stored));

            // Setting the tag up again resets its freeze to the initial 2 s.
            FrequentCheckUtil.FreshFreezeTime(tag, 2f, 3f, 5000, 2, 6);
            Assert.Equal(2f, FrequentCheckUtil.GetFreezeTime(tag));
        }

        [Fact]
        public void ThrottleSplitsWindowsHistoryIsTrimmedAndUnconfiguredTagsThrow()
        {
            TestHost.Bootstrap();
            var t0 = new DateTime(2024, 1, 1);
            var times = new List<DateTime> { t0, t0.AddMilliseconds(400), t0.AddMilliseconds(500), t0.AddMilliseconds(1200) };
            // Groups start at their first value and are inclusive: +400 and +500 are within 500 ms
            // of t0, and +1200 starts a second group, giving 3 and 1.
            Assert.Equal(new[] { 3, 1 }, times.Throttle(500).Select(g => g.Count));
            // An empty list gives one empty group, not zero groups.
            Assert.Empty(Assert.Single(new List<DateTime>().Throttle(500)));
            var groups = new List<long> { 100, 101, 105 }.Throttle(2000);
            // A gap of 1 stays in the group, but 5 does not, although both are far under 2000;
            // long values are not compared to the window as raw numbers.
            Assert.Equal(new[] { new List<long> { 100, 101 }, new List<long> { 105 } }, groups);

            // History is trimmed to the newest CacheCount once it holds more than twice that.
            var tag = "tag" + Guid.NewGuid().ToString("N");
            // A 0 ms window with a lock count of 100 never locks, so only the trimming by
            // CacheCount 2 is tested.
            FrequentCheckUtil.FreshFreezeTime(tag, 1f, 0f, 0, 100, 2);
            for (var i = 0; i < 4; i++) FrequentCheckUtil.CheckFrequent(tag);
            // Four entries are kept, since four is not more than twice 2.
            Assert.Equal(4, FrequentCheckUtil.GetDateCache(tag).Count);
            Assert.Equal((false, 0f), FrequentCheckUtil.CheckFrequent(tag));
            // The fifth check makes five entries, more than four, so the history drops back to the
            // newest 2; the check is still not frequent.
            Assert.Equal(2, FrequentCheckUtil.GetDateCache(tag).Count);

            // A tag never set up with FreshFreezeTime throws KeyNotFoundException, so that setup
            // must come before any check.
            Assert.Throws<KeyNotFoundException>(() => FrequentCheckUtil.CheckFrequent("unset" + tag));
        }
    }

    public class FormatAndLocalizeTests
    {
        [Fact]
        public void AccountFormatsAreCheckedAndMailSitesFound()
        {
            TestHost.Bootstrap();
            // A phone number needs 11 digits starting with 1; a 2 first, ten digits, a comma or
            // null fail.
            Assert.True(RegexUtil.IsPhoneNumber("13800138000"));
            Assert.False(RegexUtil.IsPhoneNumber("23800138000"));
            Assert.False(RegexUtil.IsPhoneNumber("1380013800"));
            Assert.False(RegexUtil.IsPhoneNumber("138,0138000"));
            Assert.False(RegexUtil.IsPhoneNumber(null));
            // Dots and hyphens in the name, subdomains and a bracketed IP pass; a domain without a
            // dot, a six-letter last label or an empty string fail.
            Assert.True(RegexUtil.IsEmail("ann.lee-1@mail.example.com"));
            Assert.True(RegexUtil.IsEmail("ann@[10.0.0.1]"));
            Assert.False(RegexUtil.IsEmail("ann@example"));
            Assert.False(RegexUtil.IsEmail("ann@example.comcom"));
            Assert.False(RegexUtil.IsEmail(""));
            // Exactly six digits, leading zero allowed; letters, seven digits or null fail.
            Assert.True(RegexUtil.IsSixNumber("012345"));
            Assert.False(RegexUtil.IsSixNumber("12345a"));
            Assert.False(RegexUtil.IsSixNumber("1234567"));
            Assert.False(RegexUtil.IsSixNumber(null));

            // Only the part from the last '@' is lowered.
            Assert.Equal("Ann.Lee@example.com", RegexUtil.EmailToLowerCase("Ann.Lee@Example.COM"));
            // With two '@', text before the last one keeps its case.
            Assert.Equal("a@B@example.com", RegexUtil.EmailToLowerCase("a@B@EXAMPLE.com"));
            // Without any '@' the text is unchanged; a leading '@' still lowers the rest, and null
            // throws.
            Assert.Equal("NoAt.COM", RegexUtil.EmailToLowerCase("NoAt.COM"));
            Assert.Equal("@Example.COM", RegexUtil.EmailToLowerCase("@Example.COM"));
            Assert.Throws<NullReferenceException>(() => RegexUtil.EmailToLowerCase(null));

            // Known mail domains map to their webmail pages, outlook.com and hotmail.co both to
            // Outlook; other domains give a Baidu search for the domain's first label.
            Assert.Equal("https://mail.qq.com/", EmailUtil.GetEmailMainUrl("me@qq.com"));
            Assert.Equal("https://outlook.live.com/", EmailUtil.GetEmailMainUrl("me@outlook.com"));
            Assert.Equal("https://outlook.live.com/", EmailUtil.GetEmailMainUrl("me@eu.hotmail.co"));
            Assert.Equal("https://www.baidu.com/s?wd=example", EmailUtil.GetEmailMainUrl("me@example.com"));
            Assert.Equal("https://www.baidu.com/s?wd=localhost", EmailUtil.GetEmailMainUrl("me.too@localhost"));
        }

        [Fact]
        public void ValidatePasswordReportsTheFirstFailedRule()
        {
            TestHost.Bootstrap();
            const string blank = "密码格式错误，请确保密码中不含空格";
            const string tooLong = "密码长度过长，不能超过32位";
            const string tooShort = "密码不能小于八位，且必须同时包含大小写字母、数字或特殊字符";
            const string kinds = "密码必须同时包含大小写字母、数字或特殊字符";
            var cases = new[]
            {
                ("Passw0rd1", true, ""),
                ("Password!", true, ""),
                ("Aa1" + new string('a', 29), true, ""),
                ("Pa ss", false, blank),
                ("Pass w0rd1", false, blank),
                ("Pw0rd", false, tooShort),
                ("Aa1" + new string('a', 30), false, tooLong),
                ("password1", false, kinds),
                ("Password", false, kinds),
            };
            foreach (var (password, ok, message) in cases)
            {
                // Spaces are checked first ("Pa ss" is also short), then length, then kinds. 32
                // characters pass and 33 fail. Upper and lower case plus a digit or a special
                // character are needed. Success leaves an empty error.
                Assert.Equal(ok, RegexUtil.ValidatePassword(password, out var error));
                Assert.Equal(message, error);
            }
        }

        [Fact]
        public void ErrorTextsFallBackAndLanguagesMap()
        {
            TestHost.Bootstrap();
            var localization = Localization.Instance;
            // Passwd_err has its own text, yet a passed text still wins over it.
            Assert.Equal("您输入的密码有误, 请重新尝试", localization.GetErrorCodeLocalization(LegacyErrCode.Passwd_err));
            Assert.Equal("custom", localization.GetErrorCodeLocalization(LegacyErrCode.Passwd_err, "custom"));
            // A code without text falls back to its enum name, and an undefined code to its
            // number.
            Assert.Equal("NRIC_not_match", localization.GetErrorCodeLocalization(LegacyErrCode.NRIC_not_match));
            Assert.Equal("5000", localization.GetErrorCodeLocalization((LegacyErrCode)5000));
            // Code 9001 gives the throttle message.
            Assert.Equal("操作频繁，请稍后再试", ErrCodeLocalize.GetMessage((LegacyErrCode)9001));
            Assert.Equal("fallback", localization.GetNetLocalization("no/such/term", "fallback"));

            // Client names match without regard to case; unknown names and null map to En.
            Assert.Equal(ServerLanguage.Kr, Localization.ClientLanguage2ServerLanguage("korean"));
            Assert.Equal(ServerLanguage.En, Localization.ClientLanguage2ServerLanguage("Klingon"));
            Assert.Equal(ServerLanguage.En, Localization.ClientLanguage2ServerLanguage((string)null));
            // Every ClientLanguage value maps to a defined ServerLanguage.
            foreach (ClientLanguage language in Enum.GetValues(typeof(ClientLanguage)))
            {
                Assert.True(Enum.IsDefined(typeof(ServerLanguage), Localization.ClientLanguage2ServerLanguage(language)));
            }
            Assert.Equal(ServerLanguage.Thai, Localization.ClientLanguage2ServerLanguage(ClientLanguage.Thai));
        }

        [Fact]
        public void LocalizationBeforeInjectGivesTheDefaults()
        {
            // A Localization never injected gives empty texts or the passed default, ignores a set
            // CurrentLanguage, and throws on InjectEvent.
            var localization = new Localization();
            Assert.Equal(string.Empty, localization.GetErrorCodeLocalization(LegacyErrCode.Passwd_err));
            Assert.Equal("d", localization.GetErrorCodeLocalization(LegacyErrCode.Passwd_err, "d"));
            Assert.Equal("d", localization.GetNetLocalization("cloudsave/msg", "d"));
            Assert.Equal("d", localization.GetNetLocalization("cloudsave/msg", "English", "d"));
            localization.CurrentLanguage = "English";
            Assert.Equal(string.Empty, localization.CurrentLanguage);
            Assert.Throws<NullReferenceException>(() => localization.InjectEvent());
        }
    }
}
