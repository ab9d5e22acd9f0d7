using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALVORIAStandalone.Core.ClientMessage
{
    /// <summary>
    /// Frame envelope: msgId numbers the frame, ackId acknowledges every frame received up to it,
    /// body is the message written by ClientSerilizer with its concrete type.
    /// </summary>
    public class DataContainer
    {
        public int msgId;
        public int ackId;
        public string _sessionId;
        public JToken body;

        public DataContainer()
        {
        }

        public DataContainer(BaseMsg body)
        {
            this.body = ClientSerilizer.serilizerAll(body, typeof(BaseMsg));
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(new { msgId, ackId, _sessionId, body });
        }

        /// <summary>
        /// Date strings are left as strings here; the Serilizer reads them when it knows the field
        /// type.
        /// </summary>
        public static DataContainer Deserialize(string data)
        {
            return JsonConvert.DeserializeObject<DataContainer>(data, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
