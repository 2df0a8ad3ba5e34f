/*
 * Extension methods that turn a JSON string into a typed object and any object into JSON with
 * Json.NET, each call building its own settings object with the same three options.
 */
using Newtonsoft.Json;
namespace Branebex.Common.JSON
{
    public static class ConvertJsonToObject
    {
        public static T JsonToObject<T>( this string json )
        {
            return JsonConvert.DeserializeObject<T>(
                json , new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Local , //设置 JSon.net 的时区
                    NullValueHandling = NullValueHandling.Ignore ,       //序列化时是否忽略空值
                    MissingMemberHandling = MissingMemberHandling.Ignore //反序列化时是否忽略没有的属性
                }
            );
        }

        public static string ToJson( this object obj )
        {
            // Keep these settings matched with JsonToObject, otherwise dates or omitted null
            // members may not survive a ToJson then JsonToObject round trip.
            return JsonConvert.SerializeObject(
                obj , new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Local , //设置 JSon.net 的时区
                    NullValueHandling = NullValueHandling.Ignore ,       //序列化时是否忽略空值
                    MissingMemberHandling = MissingMemberHandling.Ignore //反序列化时是否忽略没有的属性
                }
            );
        }
    }
}
