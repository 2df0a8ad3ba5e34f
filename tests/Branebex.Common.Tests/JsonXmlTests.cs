/*
 * Checks the JSON converters, the XML-to-object parser and the XElement/XAttribute value readers.
 * The two JSON helpers differ on nulls: one leaves null members out, the other writes them. The
 * value readers return null or an empty value for a missing or empty node instead of throwing, and
 * the list readers split on commas.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Branebex.Common.JSON;
using Branebex.Common.Linq;
using Branebex.Common.XML;
using Xunit;

namespace Branebex.Common.Tests
{
    public class JsonXmlTests
    {
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public string Note { get; set; }
        }

        public class Reply
        {
            public string Result { get; set; }
            public string Text { get; set; }
        }

        [Fact]
        public void ConvertJsonToObjectLeavesOutNullsAndIgnoresUnknownMembers()
        {
            // Note is null and so absent from the output, while the unknown "Other" is skipped
            // when reading.
            Assert.Equal("{\"Name\":\"a\",\"Count\":2}", ConvertJsonToObject.ToJson(new Item { Name = "a", Count = 2 }));
            var item = "{\"Name\":\"b\",\"Count\":3,\"Other\":1}".JsonToObject<Item>();
            Assert.Equal("b", item.Name);
            Assert.Equal(3, item.Count);
        }

        [Fact]
        public void InterfaceConvertorRoundTrips()
        {
            var json = InterfaceConvertor.ToJson(new Item { Name = "c", Count = 4 });
            // InterfaceConvertor writes nulls, so Note appears as null.
            Assert.Equal("{\"Name\":\"c\",\"Count\":4,\"Note\":null}", json);
            Assert.Equal("c", json.JSONStringToClass<Item>().Name);
        }

        [Fact]
        public void XmlHelperParsesWithTheRootFromTheText()
        {
            // The root element is RESPONSE, not Reply, so the root name is taken from the text;
            // the GB2312 declaration doesn't stop the Chinese text coming through.
            var reply = XmlHelper.Parse<Reply>("<?xml version=\"1.0\" encoding=\"GB2312\"?><RESPONSE><Result>OK</Result><Text>中文</Text></RESPONSE>");
            Assert.Equal("OK", reply.Result);
            Assert.Equal("中文", reply.Text);
            // A document with a DTD is rejected with InvalidOperationException, and the last case
            // must throw exactly Exception, since Assert.Throws doesn't accept subtypes.
            Assert.Throws<InvalidOperationException>(() => XmlHelper.Parse<Reply>("<!DOCTYPE REPLY [<!ENTITY x \"y\">]><REPLY><Result>&x;</Result></REPLY>"));
            Assert.Throws<Exception>(() => XmlHelper.Parse<Reply>("<a><b>1</b></a>"));
        }

        [Fact]
        public void ElementValuesOnPresentEmptyAndMissingNodes()
        {
            var g = Guid.NewGuid();
            var x = XElement.Parse("<r d=\"1.5\" e=\"\" l=\"1,2,\"><d>2.5</d><t> 2024-01-02 </t><s> a </s><e/><l>1,,2,3</l><g>" + g + "</g><gl>" + g + ",</gl><n>9</n></r>");
            Assert.Equal(2.5, x.Element("d").GetDoubleValue());
            Assert.Equal(1.5, x.Attribute("d").GetDoubleValue());
            // Empty and missing nodes give null from the numeric readers instead of throwing.
            Assert.Null(x.Element("e").GetDoubleValue());
            Assert.Null(x.Element("missing").GetIntValue());
            Assert.Null(x.Attribute("e").GetDecimalValue());
            Assert.Equal(new DateTime(2024, 1, 2), x.Element("t").GetDateTimeValue());
            Assert.Equal("a", x.Element("s").GetTrimStringValue());
            // GetStringValue keeps the spaces and gives "" for a missing node, while
            // GetTrimStringValue trims.
            Assert.Equal(" a ", x.Element("s").GetStringValue());
            Assert.Equal("", x.Element("missing").GetStringValue());
            // Empty entries between commas are dropped, so "1,,2,3" gives three items, and a
            // missing node gives null.
            Assert.Equal(new List<string> { "1", "2", "3" }, x.Element("l").GetStringListValue());
            Assert.Null(x.Element("missing").GetStringListValue());
            Assert.Equal(new List<int> { 1, 2, 3 }, x.Element("l").GetIntListValue());
            Assert.Equal(new List<int> { 1, 2 }, x.Attribute("l").GetIntListValue());
            // On an empty element the int list reader gives an empty list, while the Guid list
            // reader gives null.
            Assert.Empty(x.Element("e").GetIntListValue());
            Assert.Equal(9L, x.Element("n").GetLongValue());
            Assert.Equal(9m, x.Element("n").GetDecimalValue());
            Assert.Equal(g, x.Element("g").GetGuidValue());
            // The trailing comma after the Guid leaves no extra entry.
            Assert.Equal(new List<Guid> { g }, x.Element("gl").GetGuidListValue());
            Assert.Null(x.Element("e").GetGuidListValue());

            // ValueOrDefault gives "" or the supplied default only when the node is missing; a
            // present value wins.
            Assert.Equal("9", x.Element("n").ValueOrDefault());
            Assert.Equal("", x.Element("missing").ValueOrDefault());
            Assert.Equal("-", x.Attribute("missing").ValueOrDefault("-"));
            Assert.Equal("1.5", x.Attribute("d").ValueOrDefault("-"));
        }
    }
}
