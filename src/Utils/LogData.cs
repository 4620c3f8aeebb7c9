/*
 * Serializable record of one log message with its level, two optional tags and creation time, as
 * stored by ConcreteLog.
 */
using System;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// 日志结构体
    /// </summary>
    [Serializable]
    public class LogData
    {
        public LogType logType;
        public string Tag1;
        public int Tag2;
        public string data;
        public long UnixTick;

        public LogData(string data, LogType logType = LogType.Log, string Tag1 = "", int Tag2 = -1)
        {
            this.data = data;
            this.Tag1 = Tag1;
            this.Tag2 = Tag2;
            this.logType = logType;
            // Stamped at construction from DateTime.Now, the local clock.
            this.UnixTick = TimeUtil.Unix(DateTime.Now);
        }

        public override string ToString()
        {
            return data;
        }
    }
}
