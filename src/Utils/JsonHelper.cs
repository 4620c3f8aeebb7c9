/*
 * Forwards JSON loading, parsing and writing to the IJson passed to Inject. Until one is injected,
 * each call logs an error through LogHelper and returns a default value.
 */
namespace BraroNia.Services.Accounts.Utils
{
    public class JsonHelper : Singleton<JsonHelper>, IJson, Inject<IJson>
    {
        private IJson json;
        public void Inject(IJson t)
        {
            this.json = t;
        }
        public T LoadJson<T>(string filePath)
        {
            if (json != null)
            {
                return json.LoadJson<T>(filePath);
            }
            else
            {
                LogHelper.Instance.LogError($"LoadJson fail, IJson is null");
            }
            // Returns default(T), which is null for reference types and zero values for value
            // types. Callers therefore cannot tell a missing IJson from JSON that decodes to null.
            return default;
        }
        public virtual T ParseJson<T>(string data)
        {
            if (json != null)
            {
                return json.ParseJson<T>(data);
            }
            else
            {
                LogHelper.Instance.LogError($"ParseJson fail, IJson is null");
            }
            return default;
        }
        public void SaveJson(object obj, string filePath, bool isPretty = false)
        {
            if (json != null)
            {
                json.SaveJson(obj, filePath, isPretty);
            }
            else
            {
                LogHelper.Instance.LogError($"LoadJson fail, IJson is null");
            }
        }
        public virtual string ToJson<T>(object data, bool isPretty = false)
        {
            if (json != null)
            {
                return json.ToJson<T>(data, isPretty);
            }
            else
            {
                LogHelper.Instance.LogError($"ToJson fail, IJson is null");
            }
            // Returns an empty string rather than null when no IJson is set.
            return string.Empty;
        }
    }
}
