/*
 * Converts trimmed strings into typed values. ConvertLinqData yields a nullable struct.
 * ParseToType finds the generic ParseTo method of Utility.WebExtensions by reflection and invokes
 * it for a type known only at run time.
 */
using System;
using System.Reflection;
namespace Branebex.Common.Linq
{
    public static class stringExtensions
    {
        /// <summary>
        /// 处理Lambdaquery查询传递的参数问题  (where p=>p.InfoCode.ToString() ==  "AAAA")
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Nullable<T> ConvertLinqData<T>(this string text) where T : struct
        {
            text = text.Trim();
            Nullable<T> value = null;
            // After trimming, empty text returns null; " 42 " as int gives 42, and "abc" throws a
            // FormatException.
            if (text.Length > 0 || typeof(T) == typeof(string))
            {
                value = new Nullable<T>((T)Convert.ChangeType(text, typeof(T)));
            }
            return value;
        }
        /// <summary>
        /// 通过反射机制动态获取转义后的类型
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public static object ParseToType(this string text, Type targetType)
        {
            text = text.Trim();
            Type utype = targetType;
            // A Nullable<> target is unwrapped first, so int? leads to a call of ParseTo<int> with
            // the trimmed text.
            if (utype.Name.StartsWith("Nullable")) utype = targetType.GetGenericArguments()[0];
            Type extensionsType = typeof(Utility.WebExtensions);
            MethodInfo pinfo = extensionsType.GetMethod("ParseTo", BindingFlags.Public | BindingFlags.Static);
            pinfo = pinfo.MakeGenericMethod(new Type[] { utype });
            return pinfo.Invoke(null, new object[] { text });
        }
    }
}
