/*
 * Sends every logging, search and clearing call to one ILog agent that Init installs. Callers can
 * therefore use the shared instance before any concrete logger exists. Until an agent is set,
 * writes are dropped and searches report nothing found. Init installs the agent only the first
 * time unless force is true. A second unforced call keeps the first agent and reports the attempt
 * through that agent's LogError. The forwarding methods are virtual, so a subclass can intercept
 * single calls.
 */
namespace BraroNia.Services.Accounts.Utils
{
    public class LogHelper : Singleton<LogHelper>, ILog, InitEx<ILog>
    {
        public LogHelper()
        {
        }

        public bool IsInit { get; set; }

        public void Init(ILog t, bool force = false)
        {
            // IsInit has a public setter, so code elsewhere can mark the helper initialised
            // without installing an agent; after that, every unforced Init is refused.
            if (!IsInit | force)
            {
                _agent = t;
                IsInit = true;
            }
            else
            {
                // The refusal goes through LogError, which reaches the agent already installed; if
                // IsInit was set with no agent, the message is dropped.
                LogError("请勿重复设置log代理，如果需要重置代理，请将force参数改为true强制设置，重置log代理可能造成当前日志数据丢失");
            }
        }

        public virtual void ShowLog(string log, LogType logType)
        {
            if (_agent != null)
            {
                _agent.ShowLog(log, logType);
            }
        }

        public virtual void AddLog(object data, LogType logType, string tag1 = "", int tag2 = -1)
        {
            if (_agent != null)
            {
                _agent.AddLog(data, logType, tag1, tag2);
            }
        }

        public virtual void ClearLog()
        {
            if (_agent != null)
            {
                _agent.ClearLog();
            }
        }

        public virtual bool FindLog(string keyword, out string[] result)
        {
            if (_agent != null)
            {
                return _agent.FindLog(keyword, out result);
            }

            // With no agent, searches give an empty array plus false, so callers can iterate
            // result without a null check.
            result = new string[0];
            return false;
        }

        public virtual bool FindTagLog(string tag, out string[] result)
        {
            if (_agent != null)
            {
                return _agent.FindTagLog(tag, out result);
            }

            result = new string[0];
            return false;
        }

        public virtual bool FindTagLog(int tag, out string[] result)
        {
            if (_agent != null)
            {
                return _agent.FindTagLog(tag, out result);
            }

            result = new string[0];
            return false;
        }

        public virtual string[] GetAllLog()
        {
            if (_agent != null)
            {
                return _agent.GetAllLog();
            }

            // Unlike the Find methods, this returns null rather than an empty array when no agent
            // is installed.
            return null;
        }

        public virtual void Log(object data)
        {
            if (_agent != null)
            {
                _agent.Log(data);
            }
        }

        public virtual void Log(object data, string tag)
        {
            if (_agent != null)
            {
                _agent.Log(data, tag);
            }
        }

        public virtual void Log(object data, int tag)
        {
            if (_agent != null)
            {
                _agent.Log(data, tag);
            }
        }

        public virtual void LogError(object message)
        {
            if (_agent != null)
            {
                _agent.LogError(message);
            }
        }

        public virtual void LogError(object message, string tag)
        {
            if (_agent != null)
            {
                _agent.LogError(message, tag);
            }
        }

        public virtual void LogError(object message, int tag)
        {
            if (_agent != null)
            {
                _agent.LogError(message, tag);
            }
        }

        public virtual void LogWarning(object message)
        {
            if (_agent != null)
            {
                _agent.LogWarning(message);
            }
        }

        public virtual void LogWarning(object message, string tag)
        {
            if (_agent != null)
            {
                _agent.LogWarning(message, tag);
            }
        }

        public virtual void LogWarning(object message, int tag)
        {
            if (_agent != null)
            {
                _agent.LogWarning(message, tag);
            }
        }

        public virtual void ReadLog(string data)
        {
            if (_agent != null)
            {
                _agent.ReadLog(data);
            }
        }

        private ILog _agent;

        public static bool IsShowLog;
    }
}
