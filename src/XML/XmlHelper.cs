/*
 * Deserialises an XML string into T using an XmlSerializer whose root element name is taken from
 * the first tag in the text. Serializers are cached in a static concurrent dictionary, keyed by
 * the first case-insensitive match of "RE" followed by word characters anywhere in the text. Text
 * lacking either match throws before any parsing.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;

namespace Branebex.Common.XML
{
    /// <summary>
    /// XmlHelper对象
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// A tag name must start right after '&lt;', so "&lt;?xml ...?&gt;" and "&lt;!-- --&gt;"
        /// are skipped. The lazy match stops at a space or '&gt;', so both "&lt;Resp a=\"1\"&gt;"
        /// and "&lt;Resp&gt;" give "Resp".
        /// </summary>
        static Regex rgxRoot = new Regex(@"<(\w+?)[ >]", RegexOptions.Compiled);
        /// <summary>
        /// The first match anywhere in the text becomes the key, for example "Response" from
        /// "&lt;Response&gt;", since \w+ takes the whole word.
        /// </summary>
        static Regex rgxCid = new Regex(@"RE\w+", RegexOptions.IgnoreCase);        

        static ConcurrentDictionary<string, XmlSerializer> cache = new ConcurrentDictionary<string, XmlSerializer>();

        public static T Parse<T>(string strBody)
        {
            var root = GetRoot(strBody);
            var key = GetCommand(strBody);

            XmlSerializer serializer;
            // The key does not include T, so each key must always be parsed into the same type;
            // the cached serializer is reused as is.
            cache.TryGetValue(key, out serializer);
            if (serializer == null)
            {
                var xRoot = new XmlAttributes();
                xRoot.XmlRoot = new XmlRootAttribute(root);

                var xOver = new XmlAttributeOverrides();
                xOver.Add(typeof(T), xRoot);

                serializer = new XmlSerializer(typeof(T), xOver);
                // Only the first serializer built for a key is stored; later builds for the same
                // key are used once and then dropped.
                if (!cache.ContainsKey(key))
                {
                    cache[key] = serializer;
                }
            }
            object obj;
            // The text is re-encoded as GB2312 bytes, so non-ASCII content is read correctly only
            // if the XML declares that encoding. DTD processing is prohibited and no resolver is
            // set, so a DOCTYPE makes the reader throw.
            using (Stream msInput = new MemoryStream(Encoding.GetEncoding("GB2312").GetBytes(strBody)))
            using (XmlReader reader = XmlReader.Create(msInput, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                obj = serializer.Deserialize(reader);
            }

            return (T)obj;
        }

        private static string GetCommand(string strXml)
        {
            Match evtMatch = rgxCid.Match(strXml);
            if (evtMatch.Success)
                return evtMatch.Groups[0].ToString();
            else
                throw new Exception("Invalid XML response format!");
        }

        private static string GetRoot(string strBody)
        {
            Match evtMatch = rgxRoot.Match(strBody);
            if (evtMatch.Success)
                return evtMatch.Groups[1].ToString();
            else
                throw new Exception("Invalid XML response format!");
        }
    }
}
