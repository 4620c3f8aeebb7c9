/*
 * Implements the data and file agent interfaces on top of Unity. Key-value calls go straight to
 * PlayerPrefs, objects are stored there as JSON strings through JsonHelper, and file calls use
 * System.IO on caller-supplied paths. Reads of absent data return defaults instead of failing:
 * missing keys give the supplied default or default(T), and missing files give an empty string or
 * null. Writes to refused locations log an error and return without writing or throwing.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public class ConcreteDataFileAgent: IDataAgent, IFileAgent
    {
        public void DeleteFile(string path)
        {
            // File.Delete does nothing when the file does not exist, so deleting twice is
            // harmless.
            File.Delete(path);
        }

        public string InternalPersistentPath
        {
            get
            {
                return Application.persistentDataPath;
            }
        }

        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public int GetInt(string key, int default_value)
        {
            return PlayerPrefs.GetInt(key, default_value);
        }

        public void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public string GetString(string key, string default_value)
        {
            return PlayerPrefs.GetString(key, default_value);
        }

        public void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        public float GetFloat(string key, float default_value)
        {
            return PlayerPrefs.GetFloat(key, default_value);
        }

        public T GetObject<T>(string key)
        {
            // An absent key and a stored empty string both come back as default(T), for example
            // null for a class.
            string json = GetString(key, string.Empty);
            
            if (!string.IsNullOrEmpty(json))
            {
                return JsonHelper.Instance.ParseJson<T>(json);
            }
            
            return default(T);
        }

        public void SetObject<T>(string key, T t)
        {
            
            // Goes through SetString, so the JSON sits in PlayerPrefs and is only written to disk
            // when Save is called.
            string json = JsonHelper.Instance.ToJson<T>(t, true);
            SetString(key, json);
        }

        public void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public void Save()
        {
            PlayerPrefs.Save();
        }

        public void DeleteData()
        {
            PlayerPrefs.DeleteAll();
            // Calling Save right after DeleteAll makes the wipe persistent immediately, instead of
            // waiting for a later save.
            PlayerPrefs.Save();
        }

        private void EnsureDirectoryExists(string path)
        {
            string directoryName = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        public void WriteFile(string path, string contents)
        {
            // Any path starting with streamingAssetsPath is rejected with a logged error, and the
            // call returns normally, so callers get no failure signal.
            if (path.StartsWith(Application.streamingAssetsPath))
            {
                Debug.LogError($"无法在非编辑器平台中向streamingAssetsPath写入数据");
                return;
            }

            // Creates missing parent folders so the first write into a new directory succeeds.
            EnsureDirectoryExists(path);
            File.WriteAllText(path, contents);
        }

        public string ReadFile(string path)
        {
            // A missing file reads as an empty string, which ReadObject then treats as no data.
            if (!Exists(path)) return string.Empty;

            return File.ReadAllText(path);
        }

        public void WriteByte(string path, byte[] contents)
        {
            // Stricter than WriteFile: bytes may only be written under persistentDataPath, and any
            // other path is logged and skipped.
            if (!path.StartsWith(Application.persistentDataPath))
            {
                Debug.LogError($"无法在非编辑器平台中向persistentDataPath以外的路径写入数据");
                return;
            }

            EnsureDirectoryExists(path);
            File.WriteAllBytes(path, contents);
        }

        public byte[] ReadByte(string path)
        {
            if (!Exists(path)) return null;

            return File.ReadAllBytes(path);
        }

        public void WriteObject<T>(object obj, string path)
        {
            // Serializes with type argument T and writes through WriteFile, so the
            // streamingAssetsPath rule applies here too.
            string json = JsonHelper.Instance.ToJson<T>(obj, true);
            WriteFile(path, json);
        }

        public T ReadObject<T>(string path)
        {
            T ret = default(T);

            string json = ReadFile(path);
            if (!String.IsNullOrEmpty(json))
            {
                ret = JsonHelper.Instance.ParseJson<T>(json);
            }

            return ret;
        }

        public  bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
