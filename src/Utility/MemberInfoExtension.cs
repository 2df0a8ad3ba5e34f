/*
 * Tests for and fetches custom attributes on reflected members. Every lookup goes through the
 * params GetAttribute overload, which gathers the matching attributes, inherited ones included,
 * into a set. The Has methods only test whether that set is empty, except HasAllAttribute, which
 * checks each type on its own. A null member yields no attributes instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// MemberInfoの拡張メソッドを定義するクラスです。
    /// </summary>
    public static class MemberInfoExtension
    {
        /// <summary>
        /// 指定の属性が設定されているか判断します。
        /// </summary>
        /// <typeparam name="TAttribute">判定対象の属性</typeparam>
        /// <param name="memberInfo">判定対象<see cref="MemberInfo"/></param>
        public static bool HasAttribute<TAttribute>(this MemberInfo memberInfo)
            where TAttribute : Attribute
        {
            return HasAttribute(memberInfo, typeof(TAttribute));
        }

        /// <summary>
        /// 指定の属性が設定されているか判断します。
        /// </summary>
        /// <param name="memberInfo">判定対象<see cref="MemberInfo"/></param>
        /// <param name="attributeTypes">判定対象の属性型</param>
        /// <returns>指定した属性のいずれかが設定されている場合は<c>true</c>、それ以外は<c>false</c>を返します。</returns>
        public static bool HasAttribute(this MemberInfo memberInfo, params Type[] attributeTypes)
        {
            // With no types given, nothing is collected and the result is false.
            return memberInfo.GetAttribute(attributeTypes).Any();
        }

        /// <summary>
        /// 指定のいずれかの属性を持っているか判断します。
        /// </summary>
        /// <param name="memberInfo">判定対象<see cref="MemberInfo"/></param>
        /// <param name="attributeTypes">判定対象の属性型</param>
        /// <returns>指定した属性のいずれかが設定されている場合は<c>true</c>、それ以外は<c>false</c>を返します。</returns>
        public static bool HasAnyAttribute(this MemberInfo memberInfo, params Type[] attributeTypes)
        {
            // Behaves exactly like HasAttribute: true as soon as at least one of the given types
            // is found.
            return memberInfo.GetAttribute(attributeTypes).Any();
        }

        /// <summary>
        /// 指定の全ての属性を持っているか判断します。
        /// </summary>
        /// <param name="memberInfo">判定対象<see cref="MemberInfo"/></param>
        /// <param name="attributeTypes">判定対象の属性型</param>
        /// <returns>指定した属性のすべてが設定されている場合は<c>true</c>、それ以外は<c>false</c>を返します。</returns>
        public static bool HasAllAttribute(this MemberInfo memberInfo, params Type[] attributeTypes)
        {
            // Each type is looked up separately, so a member passes only if every type matches. An
            // empty type list makes All return true, so HasAllAttribute() with no arguments is
            // true even for a member without attributes.
            return attributeTypes.All(attributeType => memberInfo.HasAttribute(attributeType));
        }

        /// <summary>
        /// 指定の属性を取得します。
        /// </summary>
        /// <typeparam name="TAttribute">取得対象とする属性型</typeparam>
        /// <param name="memberInfo">取得対象<see cref="MemberInfo"/></param>
        /// <returns>指定の属性を返します。</returns>
        public static TAttribute GetAttribute<TAttribute>(this MemberInfo memberInfo)
            where TAttribute : Attribute
        {
            if (memberInfo == null)
            {
                return default(TAttribute);
            }

            // FirstOrDefault gives null when nothing matches. When several attributes of the type
            // are present, the one returned depends on the set's enumeration order.
            return (TAttribute)memberInfo.GetAttribute(typeof(TAttribute)).FirstOrDefault();
        }

        /// <summary>
        /// 指定の属性を取得します。
        /// </summary>
        /// <param name="memberInfo">取得対象<see cref="MemberInfo"/></param>
        /// <param name="attributeTypes">取得対象とする属性型</param>
        /// <returns>指定の属性を返します。</returns>
        public static IEnumerable<Attribute> GetAttribute(this MemberInfo memberInfo, params Type[] attributeTypes)
        {
            if (memberInfo == null)
            {
                return Enumerable.Empty<Attribute>();
            }

            // The set keeps an attribute once when several requested types match it, for example
            // when both a base attribute type and its derived type are passed. It uses Attribute's
            // equality, which compares field values.
            var set = new HashSet<object>();

            // Passing true also collects attributes inherited from base members.
            foreach (var o in attributeTypes.SelectMany(attributeType => memberInfo.GetCustomAttributes(attributeType, true)))
            {
                set.Add(o);
            }

            // The set is already filled at this point, so only the cast runs lazily.
            return set.Select(s => (Attribute)s);
        }
    }
}
