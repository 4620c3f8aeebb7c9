/*
 * Keeps log messages in memory. Each Log, LogWarning and LogError overload passes its message to
 * AddLog, which stores a LogData entry and, when LogHelper.IsShowLog is true, echoes it to the
 * Unity console through ShowLog. Entries stay until ClearLog, and ReadLog can append more from
 * JSON. FindLog and the FindTagLog overloads query entries by text or by either tag, and return
 * only the message text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// 具体的日志实现
    /// </summary>
    public class ConcreteLog : ILog
    {
        /// <summary>
        /// Holds every recorded entry in insertion order; it grows through AddLog and ReadLog and
        /// empties only on ClearLog.
        /// </summary>
        private List<LogData> logDatas = new List<LogData>();

        /// <summary>
        /// Picks the UnityEngine.Debug call that matches the level; any level not listed, such as
        /// Assert or Exception, prints as a plain Debug.Log.
        /// </summary>
        public void ShowLog(string data, LogType logType)
        {
            switch (logType)
            {
                case LogType.Log:
                    UnityEngine.Debug.Log(data);
                    break;
                case LogType.Warning:
                    UnityEngine.Debug.LogWarning(data);
                    break;
                case LogType.Error:
                    UnityEngine.Debug.LogError(data);
                    break;
                default:
                    UnityEngine.Debug.Log(data);
                    break;
            }
        }

        public void Log(object data)
        {
            // ToString is called on the argument here, so a null message throws
            // NullReferenceException before anything is recorded.
            AddLog(data.ToString(), LogType.Log);
        }

        public void Log(object data, string tag)
        {
            AddLog(data.ToString(), LogType.Log, tag);
        }

        public void Log(object data, int tag)
        {
            // Numeric-tag overloads pass an empty Tag1, so these entries also match
            // FindTagLog("").
            AddLog(data.ToString(), LogType.Log, string.Empty, tag);
        }
        
        public void LogWarning(object message)
        {
            AddLog(message.ToString(), LogType.Warning);
        }

        public void LogWarning(object message, string tag)
        {
            AddLog(message.ToString(), LogType.Warning, tag);
        }
        
        public void LogWarning(object message, int tag)
        {
            AddLog(message.ToString(), LogType.Warning, string.Empty, tag);
        }

        public void LogError(object message)
        {
            AddLog(message.ToString(), LogType.Error);
        }

        public void LogError(object message, string tag)
        {
            AddLog(message.ToString(), LogType.Error, tag);
        }
        
        public void LogError(object message, int tag)
        {
            AddLog(message.ToString(), LogType.Error, "", tag);
        }

        public string[] GetAllLog()
        {
            // Returns only each entry's message text, because LogData.ToString yields data; level,
            // tags and time are dropped.
            return logDatas.Select(a => a.ToString()).ToArray();
        }

        public void ClearLog()
        {
            logDatas.Clear();
        }

        public void AddLog(object data, LogType logType, string tag1 = "", int tag2 = -1)
        {
            // Tag2 defaults to -1, so FindTagLog(-1) returns every entry logged without a numeric
            // tag; for example, both Log("a") and Log("b", "ui") match.
            var logData = new LogData(data.ToString(), logType, tag1 ,tag2);
            // The entry is stored even when display is off, so GetAllLog and the Find methods see
            // it either way.
            logDatas.Add(logData);
            if (LogHelper.IsShowLog)
                ShowLog(logData.ToString(), logType);
        }

        public void ReadLog(string data)
        {
            var readDatas = JsonHelper.Instance.ParseJson<LogData[]>(data);
            // Parsed entries are appended after the existing ones and do not replace them.
            logDatas.AddRange(readDatas);
        }

        /// <summary>
        /// 按关键字找数据
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool FindLog(string keyword, out string[] result)
        {
            result = null;
            // Matching is an ordinal, case-sensitive substring test on the message text, and a
            // null keyword throws ArgumentNullException.
            var findLog = logDatas.Where(a => a.data.Contains(keyword));
            // 发现超过0才返回true,返回数组,避免空引用
            if (findLog.Count() > 0)
            {
                result = findLog.Select(a => a.ToString()).ToArray();
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 按TAG1找数据
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool FindTagLog(string tag, out string[] result)
        {
            result = null;
            var findLog = logDatas.Where(a => a.Tag1 == tag);
            // 发现超过0才返回true,返回数组,避免空引用
            if (findLog.Count() > 0)
            {
                result = findLog.Select(a => a.ToString()).ToArray();
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 按TAG2找数据
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool FindTagLog(int tag, out string[] result)
        {
            result = null;
            var findLog = logDatas.Where(a => a.Tag2 == tag);
            // 发现超过0才返回true,返回数组,避免空引用
            if (findLog.Count() > 0)
            {
                result = findLog.Select(a => a.ToString()).ToArray();
                return true;
            }
            return false;
        }
    }
}
