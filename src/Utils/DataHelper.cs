/*
 * Stores account state in the key-value store and gives the module a single entry point for
 * storage. DataHelper is a singleton façade that forwards every data and file call to the agents
 * passed to Init. Init must therefore run first; until then the agent fields are null and any
 * forwarding call throws NullReferenceException. SdkCache scopes keys to one cache id by appending
 * '#' and the id. On top of that it stores the SDK state object, the last successful login, and a
 * lazily loaded list of used accounts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Preserve stops Unity's code stripping from removing this class and its accessors, so
    /// reflection-based JSON serialization can still find them.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class SdkStateCache
    {
        [UnityEngine.Scripting.Preserve]
        public Sdk.User User { get; set; }
        [UnityEngine.Scripting.Preserve]
        public Sdk.Session Session { get; set; }
    }

    public class SdkCache
    {
        /// <summary>
        /// Suffix added to every key this instance reads or writes; two instances with the same id
        /// share the same data.
        /// </summary>
        public string CacheId;
        
        public SdkCache(string cacheId)
        {
            this.CacheId = cacheId;
        }

        public string GetString(string tag)
        {
            // Keys have the form tag#CacheId, so tag "UsedAccounts" with id "42" becomes
            // "UsedAccounts#42". A missing key reads as an empty string.
            return DataHelper.Instance.GetString(tag + '#' +CacheId, String.Empty);
        }
        
        public string GetString(string tag, string defaultValue)
        {
            return DataHelper.Instance.GetString(tag + '#' +CacheId, defaultValue);
        }

        public void SetString(string tag, string value)
        {
            DataHelper.Instance.SetString(tag + '#' + CacheId, value);
        }
        
        public void SaveObject<T>(string tag, T t)
        {
            DataHelper.Instance.SetObject(tag + '#' +CacheId, t);
        }
        
        public T GetObject<T>(string tag)
        {
            return DataHelper.Instance.GetObject<T>(tag + '#' + CacheId);
        }
        
        public void Delete(string tag)
        {
            DataHelper.Instance.DeleteKey(tag + '#' + CacheId);
        }

        /// <summary>
        /// Returns default(T), that is null, when no state has been saved under this id.
        /// </summary>
        public SdkStateCache GetSdkStateCache()
        {
            return GetObject<SdkStateCache>("SdkStateCache");
        }

        public void ClearSdkStateCache()
        {
            Delete("SdkStateCache");
        }

        public void SaveSdkStateCache(SdkStateCache stateCache)
        {
            SaveObject("SdkStateCache", stateCache);
        }
        
        #region SessionCache operator

            public string LastLoginSuccessAccount
            {
                // Both login properties are stored as plain strings under their tag, read with an
                // empty-string default.
                set => SetString("LastLoginSuccessAccount", value);
                get => GetString("LastLoginSuccessAccount");
            }
        
            public string LastLoginSuccessPassword
            {
                set => SetString("LastLoginSuccessPassword", value);
                get => GetString("LastLoginSuccessPassword");
            }
            
            private List<string> _usedAccounts;
            
            public List<string> UsedAccounts
            {
                get
                {
                    // Loaded from storage only on first access and then cached in the field. If
                    // nothing was stored, an empty list is created and written back at once, so
                    // later sessions find it.
                    if (_usedAccounts == null)
                    {
                        _usedAccounts = GetObject<List<string>>("UsedAccounts");
                        if (_usedAccounts == null)
                        {
                            _usedAccounts = new List<string>();
                            SaveUsedAccounts();
                        }
                    }
                    
                    // Callers receive the cached list itself, so Add or Remove on it change memory
                    // only until SaveUsedAccounts is called.
                    return _usedAccounts;
                }
                
                set
                {
                    _usedAccounts = value;
                    SaveUsedAccounts();
                }
            }
            
            /// <summary>
            /// Serializes whatever _usedAccounts holds right now, without loading it first.
            /// </summary>
            public void SaveUsedAccounts() => SaveObject("UsedAccounts", _usedAccounts);

            

        #endregion

    }

    public class DataHelper : Singleton<DataHelper>,InitEx<IDataAgent,IFileAgent>,IDataAgent,IFileAgent
    {
        /// <summary>
        /// Set only in Init. Every IDataAgent member forwards to dataAgent, and every IFileAgent
        /// member forwards to fileAgent.
        /// </summary>
        private IDataAgent dataAgent;
        private IFileAgent fileAgent;
        
        public string InternalPersistentPath
        {
            get
            {
                return fileAgent.InternalPersistentPath;
            }
        }

        public bool IsInit { get; set; }
        
        public void Init(IDataAgent t,IFileAgent u, bool force = false)
        {
            // The non-short-circuit | gives the same result as || here. Agents are set on the
            // first call, or whenever force is true; otherwise the existing agents stay and only
            // an error is logged.
            if (!IsInit|force)
            {
                dataAgent = t;
                fileAgent = u;
                IsInit = true;
            }
            else
            {
                LogHelper.Instance.LogError("请勿重复设置数据代理，如果需要重置代理，请将force参数改为true强制设置，重复设置数据代理可能造成当前数据状态丢失");
            }
        }

        #region IDataAgent
        public float GetFloat(string key, float default_value)
        {
            return dataAgent.GetFloat(key, default_value);
        }

        public T GetObject<T>(string key)
        {
            return dataAgent.GetObject<T>(key);
        }

        public void SetObject<T>(string key, T t)
        {
            dataAgent.SetObject(key, t);
        }

        public void DeleteKey(string key)
        {
            dataAgent.DeleteKey(key);
        }

        public int GetInt(string key, int default_value)
        {
            return dataAgent.GetInt(key, default_value);
        }

        public string GetString(string key, string default_value)
        {
            return dataAgent.GetString(key, default_value);
        }

        public bool HasKey(string key)
        {
            return dataAgent.HasKey(key);
        }

        public void SetFloat(string key, float value)
        {
            dataAgent.SetFloat(key, value);
        }

        public void SetInt(string key, int value)
        {
            dataAgent.SetInt(key, value);
        }

        public void SetString(string key, string value)
        {
            dataAgent.SetString(key, value);
        }


        public void Save()
        {
            dataAgent.Save();
        }

        public void DeleteData()
        {
            dataAgent.DeleteData();
        }
        #endregion

        #region IFileAgent

        public void WriteFile(string path, string contents)
        {
            fileAgent.WriteFile(path, contents);
        }
        public string ReadFile(string path)
        {
            return fileAgent.ReadFile(path);
        }
        public void WriteByte(string path, byte[] contents)
        {
            fileAgent.WriteByte(path, contents);
        }

        public byte[] ReadByte(string path)
        {
            return fileAgent.ReadByte(path);
        }

        public void WriteObject<T>(object obj, string path)
        {
            fileAgent.WriteObject<T>(obj, path);
        }

        public T ReadObject<T>(string path)
        {
            return fileAgent.ReadObject<T>(path);
        }

        public bool Exists(string path)
        {
            return fileAgent.Exists(path);
        }

        public void DeleteFile(string path)
        {
            fileAgent.DeleteFile(path);
        }


        #endregion

    }
}
