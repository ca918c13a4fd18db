/*
 * Wraps Json.NET with one shared settings object, so output property names are camelCase. Reading
 * goes through the same settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Frame.Utilities.Helper
{
    /// <summary>
    /// JSON 工具：属性名以 camelCase 写出，读取时不区分大小写
    /// </summary>
    public static class JsonUtils
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// JSON 转对象；空文本得到默认值
        /// </summary>
        public static T ToObject<T>(string json)
        {
            // Null, empty or whitespace input gives default(T): null for reference types, 0 for
            // numbers.
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            // Malformed JSON throws from Json.NET; nothing here catches it.
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        /// <summary>
        /// 对象转 JSON
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, Settings);
        }
    }
}
