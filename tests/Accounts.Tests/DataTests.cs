/*
 * Exercises the persistence helpers under a test data path: DataHelper's prefs and files,
 * SdkCache's per-game keys on top of DataHelper, and JsonHelper before and after a serializer is
 * injected. WithDataPath redirects UNITY_PERSISTENT_DATA_PATH so a test can look at an empty store
 * and then return to the shared one. Names built from new GUIDs keep the tests from seeing each
 * other's keys and files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using Xunit;

namespace Accounts.Tests
{
    public class DataHelperTests
    {
        [Fact]
        public void PrefsAndFilesAreKeptAcrossARestartAndDeleted()
        {
            TestHost.Bootstrap();
            var data = DataHelper.Instance;
            var key = "k" + Guid.NewGuid().ToString("N");
            data.SetInt(key + "i", 42);
            data.SetFloat(key + "f", 1.5f);
            data.SetString(key + "s", "text");
            data.SetObject(key + "o", new List<int> { 1, 2, 3 });
            // Save runs before the path is switched, so the values are in storage when the test
            // comes back to read them.
            data.Save();
            var dir = Path.Combine(data.InternalPersistentPath, key);
            // The a folder does not exist yet; the read below expects WriteFile to create it.
            data.WriteFile(Path.Combine(dir, "a", "b.txt"), "hello");
            data.WriteByte(Path.Combine(dir, "c.bin"), new byte[] { 1, 2, 3 });
            data.WriteObject<Dictionary<string, int>>(new Dictionary<string, int> { { "x", 1 } }, Path.Combine(dir, "o.json"));

            // Another persistentDataPath holds none of them; coming back reads them from storage again.
            WithDataPath(Path.Combine(TestHost.DataPath, key + "-other"), () => Assert.False(data.HasKey(key + "i")));
            Assert.Equal(42, data.GetInt(key + "i", 0));
            Assert.Equal(1.5f, data.GetFloat(key + "f", 0f));
            Assert.Equal("text", data.GetString(key + "s", null));
            Assert.Equal(new List<int> { 1, 2, 3 }, data.GetObject<List<int>>(key + "o"));
            Assert.Equal("hello", data.ReadFile(Path.Combine(dir, "a", "b.txt")));
            Assert.Equal(new byte[] { 1, 2, 3 }, data.ReadByte(Path.Combine(dir, "c.bin")));
            Assert.Equal(1, data.ReadObject<Dictionary<string, int>>(Path.Combine(dir, "o.json"))["x"]);

            // After a key is deleted, the getter falls back to the default passed in, here "gone".
            data.DeleteKey(key + "s");
            Assert.False(data.HasKey(key + "s"));
            Assert.Equal("gone", data.GetString(key + "s", "gone"));
            Assert.True(data.Exists(Path.Combine(dir, "c.bin")));
            data.DeleteFile(Path.Combine(dir, "c.bin"));
            Assert.False(data.Exists(Path.Combine(dir, "c.bin")));
        }

        [Fact]
        public void RefusedWritesMissingEntriesAndDeleteData()
        {
            TestHost.Bootstrap();
            var data = DataHelper.Instance;
            var name = Guid.NewGuid().ToString("N");
            // Writes into streaming assets, and to a temp folder outside the persistent path, are
            // expected to be dropped without an error, leaving no file.
            var streaming = Path.Combine(UnityEngine.Application.streamingAssetsPath, name + ".txt");
            data.WriteFile(streaming, "x");
            Assert.False(File.Exists(streaming));
            var outside = Path.Combine(Path.GetTempPath(), name + ".bin");
            data.WriteByte(outside, new byte[] { 1 });
            Assert.False(File.Exists(outside));

            // For a file never written, ReadFile gives an empty string, while ReadByte, ReadObject
            // and GetObject give null.
            var missing = Path.Combine(data.InternalPersistentPath, name + ".txt");
            Assert.Equal(string.Empty, data.ReadFile(missing));
            Assert.Null(data.ReadByte(missing));
            Assert.Null(data.ReadObject<List<int>>(missing));
            Assert.Null(data.GetObject<List<int>>(name));

            // DeleteData removes every key, so it runs in a persistentDataPath of its own.
            WithDataPath(Path.Combine(TestHost.DataPath, name), () =>
            {
                data.SetInt("a", 1);
                data.SetString("b", "x");
                data.DeleteData();
                Assert.False(data.HasKey("a"));
                Assert.False(data.HasKey("b"));
            });
        }

        [Fact]
        public void SdkCacheKeepsEachGamesKeysAndUsedAccounts()
        {
            TestHost.Bootstrap();
            var id = "game" + Guid.NewGuid().ToString("N");
            // SdkCache stores each value under its name, a '#', and the game id. A second id
            // therefore sees none of the first one's values, and unknown names read as empty.
            var cache = new SdkCache(id);
            Assert.Equal(string.Empty, cache.GetString("a"));
            cache.LastLoginSuccessAccount = "me@example.com";
            Assert.Equal("me@example.com", DataHelper.Instance.GetString("LastLoginSuccessAccount#" + id, null));
            Assert.Equal(string.Empty, new SdkCache("other" + id).LastLoginSuccessAccount);

            cache.SaveSdkStateCache(new SdkStateCache { Session = new Session { Token = "t1" } });
            // Reading through a new SdkCache with the same id shows the state was stored, not just
            // kept in the instance.
            Assert.Equal("t1", new SdkCache(id).GetSdkStateCache().Session.Token);
            cache.ClearSdkStateCache();
            Assert.Null(cache.GetSdkStateCache());

            // The first read of UsedAccounts stores an empty list.
            Assert.Empty(cache.UsedAccounts);
            Assert.True(DataHelper.Instance.HasKey("UsedAccounts#" + id));
            cache.UsedAccounts.Add("a@example.com");
            cache.SaveUsedAccounts();
            Assert.Equal(new[] { "a@example.com" }, new SdkCache(id).UsedAccounts);
            // Assigning the list stores it at once, without a SaveUsedAccounts call.
            cache.UsedAccounts = new List<string> { "b@example.com" };
            Assert.Equal(new[] { "b@example.com" }, new SdkCache(id).UsedAccounts);
        }

        /// <summary>
        /// Points Unity's persistent data path at path while action runs. The finally block sets it
        /// back to TestHost.DataPath, not to any earlier value, so a failing assertion inside
        /// cannot leave later tests on the wrong path.
        /// </summary>
        private static void WithDataPath(string path, Action action)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", TestHost.DataPath);
            }
        }
    }

    public class JsonHelperTests
    {
        public class Sample
        {
            public string Name;
            public int Level;
            public List<string> Tags;
        }

        /// <summary>
        /// The expected compact form: fields in declaration order, with no spaces or line breaks.
        /// </summary>
        private const string Compact = "{\"Name\":\"Ann\",\"Level\":3,\"Tags\":[\"a\"]}";

        [Fact]
        public void ObjectsGoToJsonAndBackInTextAndFiles()
        {
            TestHost.Bootstrap();
            var json = JsonHelper.Instance;
            var sample = new Sample { Name = "Ann", Level = 3, Tags = new List<string> { "a" } };
            Assert.Equal(Compact, json.ToJson<Sample>(sample));
            // Passing true asks for indented output, seen here as line breaks; that text still
            // parses back.
            var pretty = json.ToJson<Sample>(sample, true);
            Assert.Contains("\n", pretty);
            Assert.Equal("Ann", json.ParseJson<Sample>(pretty).Name);
            Assert.Equal(new[] { "a" }, json.ParseJson<Sample>(Compact).Tags);

            var path = Path.Combine(DataHelper.Instance.InternalPersistentPath, Guid.NewGuid().ToString("N"), "s.json");
            json.SaveJson(sample, path);
            // SaveJson writes the same text ToJson returns: compact by default, indented when
            // asked.
            Assert.Equal(Compact, File.ReadAllText(path));
            json.SaveJson(sample, path, true);
            Assert.Equal(pretty, File.ReadAllText(path));
            Assert.Equal(3, json.LoadJson<Sample>(path).Level);
            Assert.Null(json.LoadJson<Sample>(path + ".missing"));
        }

        [Fact]
        public void BeforeInjectCallsGiveDefaultsAndLogAnError()
        {
            TestHost.Bootstrap();
            // This helper has no serializer injected. Each call returns its type's default (empty
            // string, null or 0) and SaveJson writes nothing. ToJson and ParseJson also log an
            // error.
            var helper = new JsonHelper();
            var path = Path.Combine(DataHelper.Instance.InternalPersistentPath, Guid.NewGuid().ToString("N") + ".json");
            Assert.Equal(string.Empty, helper.ToJson<int>(5));
            Assert.Null(helper.ParseJson<Sample>(Compact));
            Assert.Equal(0, helper.ParseJson<int>("5"));
            helper.SaveJson(new Sample(), path);
            Assert.False(File.Exists(path));
            // The file is written directly, so LoadJson has real content and still returns null
            // until Inject.
            File.WriteAllText(path, Compact);
            Assert.Null(helper.LoadJson<Sample>(path));
            Assert.True(LogHelper.Instance.FindLog("ToJson fail, IJson is null", out _));
            Assert.True(LogHelper.Instance.FindLog("ParseJson fail, IJson is null", out _));

            // After a serializer is injected, the same helper reads the file it refused before.
            helper.Inject(new NewtonsoftJson());
            Assert.Equal("Ann", helper.LoadJson<Sample>(path).Name);
        }
    }
}
