/*
 * Lets Jose's JWT code parse and serialize JSON through Newtonsoft.Json's JsonConvert.
 */
using Jose;
using Newtonsoft.Json;

namespace AlriDor.BankID
{
    public class MyJsonMapper : IJsonMapper
    {
        public T Parse<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }

}
