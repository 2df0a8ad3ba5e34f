/*
 * Converts to and from JSON through one shared JavaScriptSerializer: any object can be serialized,
 * and a string can be deserialized into T.
 */
namespace Branebex.Common.Linq
{
    #region 扩展方法
    /// <summary>
    /// 序列号DataContract类
    /// </summary>
    public static class InterfaceConvertor
    {
        /// <summary>
        /// A single static instance with its default settings, such as its maximum JSON length,
        /// serves every call.
        /// </summary>
        static System.Web.Script.Serialization.JavaScriptSerializer serial
             = new System.Web.Script.Serialization.JavaScriptSerializer();
        public static string ToJson(this object i)
        {
            return serial.Serialize(i);
        }
        /// <summary>
        /// 通过Json字符串获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="JsonStr"></param>
        /// <returns></returns>
        public static T JSONStringToClass<T>(this string JsonStr)
        {
            return serial.Deserialize<T>(JsonStr);
        }
    }
    #endregion
}
