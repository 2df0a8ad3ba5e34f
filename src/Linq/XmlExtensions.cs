/*
 * Reads XElement and XAttribute text without failing on null: a missing node yields the given
 * default, or an empty string when no default is given.
 */
using System.Xml.Linq;

namespace Branebex.Common.Linq
{
    public static class XmlExtensions
    {
        public static string ValueOrDefault(this XElement xele,string DefaultValue)
        {
            string result = "";
            // XElement.Value joins all descendant text, so an element with child elements returns
            // their combined text.
            if (xele != null) result = xele.Value; else result = DefaultValue;
            return result;
        }
        public static string ValueOrDefault(this XElement xele)
        {
            return ValueOrDefault(xele, "");
        }
        public static string ValueOrDefault(this XAttribute xele, string DefaultValue)
        {
            string result = "";
            if (xele != null) result = xele.Value; else result = DefaultValue;
            return result;
        }
        public static string ValueOrDefault(this XAttribute xele)
        {
            return ValueOrDefault(xele, "");
        }
    }
}
