using Newtonsoft.Json;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// IJson backend on Newtonsoft.Json; plug it into JsonHelper via Inject.
    /// </summary>
    public class NewtonsoftJson : IJson
    {
        /// <summary>
        /// 将Json转换为T类型的实例
        /// </summary>
        /// <param name="filePath"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T LoadJson<T>(string filePath)
        {
            // The cast throws InvalidCastException when the file holds JSON null and T is a value
            // type.
            return (T) JsonConvert.DeserializeObject(DataHelper.Instance.ReadFile(filePath), typeof(T));
        }
        /// <summary>
        /// 用于解析字符串转换为json对象
        /// </summary>
        /// <param name="json"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T ParseJson<T>(string json)
        {
            return (T) JsonConvert.DeserializeObject(json, typeof(T));
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="obj">要转成json的对象</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="isPretty">格式化</param>
        public void SaveJson(object obj, string filePath, bool isPretty = false)
        {
            var json = JsonConvert.SerializeObject(obj, isPretty ? Formatting.Indented : Formatting.None);
            DataHelper.Instance.WriteFile(filePath, json);
        }

        /// <summary>
        /// 对象转换为json字符串，isPretty=true将格式化文本内容便于查看
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isPretty"></param>
        /// <returns></returns>
        public string ToJson<T>(object obj, bool isPretty = false)
        {
            // T is not used; the runtime type of obj decides the output.
            return JsonConvert.SerializeObject(obj, isPretty ? Formatting.Indented : Formatting.None);
        }
    }
}
