/*
 * Extension methods that parse strings into value types through a per-type cache of Parse and
 * TryParse delegates held in the nested generic Parser<T>. The static constructor stores the
 * framework methods for fifteen common types directly. For any other T, the first access looks up
 * a public static Parse(string) or a TryParse(string, out T) by reflection and wraps it in a
 * DynamicMethod. It then caches that delegate, or records that no such method exists. ParseTo and
 * TryParseTo throw NotSupportedException when T has no such method, and ParseStrTo turns null or
 * unparsable input into a null Nullable<T>.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Web;
using System.Web.Caching;
using Newtonsoft.Json;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// 字符串解析成值类型的扩展方法。
    /// </summary>
    public static class WebExtensions
    {
        /// <summary>
        /// Each closed type Parser&lt;T&gt; has its own static fields, so the cache and the
        /// not-found flags are kept separately for each T.
        /// </summary>
        private static class Parser<T>
        {
            public delegate T ParseMethodDelegate(string value);
            private static bool noParseMethod = false;
            private static ParseMethodDelegate _parseMethod;


            public static ParseMethodDelegate ParseMethod
            {
                get
                {
                    // The not-found flag makes later lookups for a type without Parse return null
                    // without reflecting again.
                    if (_parseMethod != null) return _parseMethod;
                    else if (noParseMethod) return null;
                    var parseMethodInfo = typeof(T).GetMethod("Parse", new Type[] { typeof(String) });
                    // An instance method named Parse is rejected; only a static one can be called
                    // with the string as its sole argument.
                    if (parseMethodInfo != null && 0 != (parseMethodInfo.Attributes & MethodAttributes.Static))
                    {
                        var parseMethod = new DynamicMethod(typeof(T).FullName + "_Parse", typeof(T), new Type[] { typeof(string) });
                        var ilgen = parseMethod.GetILGenerator();
                        // The emitted body loads the string argument, calls Parse and returns its
                        // result unchanged, so exceptions from Parse reach the caller.
                        ilgen.Emit(OpCodes.Ldarg_0);
                        ilgen.EmitCall(OpCodes.Call, parseMethodInfo, null);
                        ilgen.Emit(OpCodes.Ret);
                        return _parseMethod = (ParseMethodDelegate)parseMethod.CreateDelegate(typeof(ParseMethodDelegate));
                    }
                    else
                    {
                        noParseMethod = true;
                        return null;
                    }
                }
                set { _parseMethod = value; }
            }
            public delegate bool TryParseMethodDelegate(string value, out T result);
            private static bool noTryParseMethod = false;
            private static TryParseMethodDelegate _tryParseMethod;
            public static TryParseMethodDelegate TryParseMethod
            {
                get
                {
                    if (_tryParseMethod != null) return _tryParseMethod;
                    else if (noTryParseMethod) return null;
                    // The out T parameter is matched as the by-ref type named by T's full name
                    // followed by &.
                    var tryParseMethodInfo = typeof(T).GetMethod("TryParse", new Type[] { typeof(String), Type.GetType(typeof(T).FullName + "&") });
                    if (tryParseMethodInfo != null)
                    {
                        var tryParseMethod = new DynamicMethod("TryParse", typeof(bool),
                                                                new Type[] { typeof(string), Type.GetType(typeof(T).FullName + "&") },
                                                                typeof(Parser<T>), false);
                        var ilgen = tryParseMethod.GetILGenerator();
                        ilgen.Emit(OpCodes.Ldarg_0);
                        ilgen.Emit(OpCodes.Ldarg_1);
                        ilgen.Emit(OpCodes.Call, tryParseMethodInfo);
                        ilgen.Emit(OpCodes.Ret);
                        return _tryParseMethod = (TryParseMethodDelegate)tryParseMethod.CreateDelegate(typeof(TryParseMethodDelegate));
                    }
                    else
                    {
                        noTryParseMethod = true;
                        return null;
                    }
                }
                set { _tryParseMethod = value; }
            }
        }



        static WebExtensions()
        {
            // Because these are set first, the reflection path is never taken for these types;
            // each method group converts to the delegate type of its property.
            Parser<short>.ParseMethod = short.Parse;
            Parser<int>.ParseMethod = int.Parse;
            Parser<long>.ParseMethod = long.Parse;
            Parser<byte>.ParseMethod = byte.Parse;
            Parser<ushort>.ParseMethod = ushort.Parse;
            Parser<uint>.ParseMethod = uint.Parse;
            Parser<ulong>.ParseMethod = ulong.Parse;
            Parser<sbyte>.ParseMethod = sbyte.Parse;
            Parser<float>.ParseMethod = float.Parse;
            Parser<double>.ParseMethod = double.Parse;
            Parser<decimal>.ParseMethod = decimal.Parse;
            Parser<bool>.ParseMethod = bool.Parse;
            Parser<DateTime>.ParseMethod = DateTime.Parse;
            Parser<TimeSpan>.ParseMethod = TimeSpan.Parse;
            Parser<Guid>.ParseMethod = Guid.Parse;

            Parser<short>.TryParseMethod = short.TryParse;
            Parser<int>.TryParseMethod = int.TryParse;
            Parser<long>.TryParseMethod = long.TryParse;
            Parser<byte>.TryParseMethod = byte.TryParse;
            Parser<ushort>.TryParseMethod = ushort.TryParse;
            Parser<uint>.TryParseMethod = uint.TryParse;
            Parser<ulong>.TryParseMethod = ulong.TryParse;
            Parser<sbyte>.TryParseMethod = sbyte.TryParse;
            Parser<float>.TryParseMethod = float.TryParse;
            Parser<double>.TryParseMethod = double.TryParse;
            Parser<decimal>.TryParseMethod = decimal.TryParse;
            Parser<bool>.TryParseMethod = bool.TryParse;
            Parser<DateTime>.TryParseMethod = DateTime.TryParse;
            Parser<TimeSpan>.TryParseMethod = TimeSpan.TryParse;
            Parser<Guid>.TryParseMethod = Guid.TryParse;
        }


        /// <summary>
        /// Parse a string to the specified type. 
        /// </summary>
        public static T ParseTo<T>(this string value)
        {
            // Exceptions from the underlying Parse, such as FormatException for bad text, are not
            // caught.
            if (Parser<T>.ParseMethod != null)
                return Parser<T>.ParseMethod(value);
            else throw new NotSupportedException();
        }

        

        /// <summary>
        /// Convert a string to the specified type.
        /// </summary>
        public static bool TryParseTo<T>(this string value, out T result)
        {
            if (Parser<T>.TryParseMethod != null)
            {
                return Parser<T>.TryParseMethod(value, out result);
            }
            else throw new NotSupportedException();
        }



        /// <summary>
        /// Parse a valid string to the specified value type, or return a null when the string is invalid.
        /// </summary>
        public static T? ParseStrTo<T>(this string value) where T : struct
        {
            // For int, "25" gives 25 and "abc" gives null; null input gives null without calling
            // TryParse, and only a type with no TryParse throws.
            if (value == null) return null;
            if (Parser<T>.TryParseMethod != null)
            {
                T result;
                if (Parser<T>.TryParseMethod(value, out result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            else throw new NotSupportedException();
        }

        
    }
}
