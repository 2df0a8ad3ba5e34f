/*
 * Creates an object from a "Namespace.Type,Assembly" string by loading the assembly and
 * instantiating the type with its default constructor.
 */
using System;
using System.Reflection;

namespace Branebex.Common.Utility
{
    public class ReflectionHelper
    {
        /// <param name="classFullName">格式类似 - "命名空间.类名,程序集名"</param>
        public static object CreateByFullName(string classFullName)
        {
            // Any failure, including a string with no comma, returns null.
            try
            {
                string[] typeInfo = classFullName.Split(',');

                return Assembly.Load(typeInfo[1]).CreateInstance(typeInfo[0]);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
