/*
 * Turns an enum value into a display label. It prefers a DisplayAttribute name, then a
 * Description, then the value's own text, and memoizes each result in a static thread-safe
 * dictionary shared by all callers. GetAttribute finds the field declared for the value and
 * delegates the attribute lookup to MemberInfoExtension.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Branebex.Common.Utility
{
    
    public static class EnumExtension
    {
        
        public static string GetDisplayName(this Enum source)
        {
            var enumType = source.GetType();
            var name = Enum.GetName(enumType, source);
            // The key joins the enum's simple type name and the member name, for example
            // Color-Red. Values with no declared member, such as combined flags, use their
            // ToString text instead.
            var key = enumType.Name + "-" + (name ?? source.ToString());
            if (_cache.ContainsKey(key))
            {
                return _cache[key];
            }
            // A DisplayAttribute without a Name caches and returns null rather than moving on to
            // the Description.
            var readableName = source.GetAttribute<DisplayAttribute>();
            if (readableName != null)
            {
                _cache[key] = readableName.Name;
                return (readableName.Name);
            }
            var desc = source.GetAttribute<DescriptionAttribute>();
            if (desc != null)
            {
                _cache[key] = desc.Description;
                return (desc.Description);
            }
            _cache[key] = source.ToString();
            return (source.ToString());
        }
        private static ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();

       public static T GetAttribute<T>(this Enum source)  where T : System.Attribute
        {
            var enumType = source.GetType();
            var name = Enum.GetName(enumType, source);
            // Enum.GetName gives null for a value that no member declares, so such values yield
            // null here.
            if (name != null)
            {
                var field = enumType.GetField(name);
                if (field!=null)
                {
                     return MemberInfoExtension.GetAttribute<T>(field);
                } 
            }
            return default(T);
        }
     
    }
}
