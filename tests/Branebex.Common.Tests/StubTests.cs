using System.Collections.Generic;
using System.IO;
using Branebex.Common.Mapping;
using LumiSoft.Net.Mail;
using MimeKit;
using Xunit;

namespace Branebex.Common.Tests
{
    public class StubTests
    {
        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        public class PersonView
        {
            public string Name { get; set; }
            public string Note { get; set; }
        }

        [Fact]
        public void MappingExtensionsCopyProperties()
        {
            var source = new Person { Name = "Ann", Age = 30 };
            var target = new Person();
            Assert.Same(target, source.CloneTo(target));
            Assert.Equal("Ann", target.Name);
            Assert.Equal(30, target.Age);

            var view = new PersonView { Note = "kept" };
            source.DynamicCloneTo(view);
            Assert.Equal("Ann", view.Name);
            Assert.Equal("kept", view.Note);

            var list = new[] { source, target }.To<List<Person>, Person>();
            Assert.Equal(new[] { source, target }, list);
            Assert.Null(((IEnumerable<Person>)null).To<List<Person>, Person>());
        }

        [Fact]
        public void MailMessageParsesWhatMimeKitWrote()
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress("a", "a@example.com"));
            message.To.Add(new MailboxAddress("b", "b@example.com"));
            message.Subject = "主题";
            message.Body = new BodyBuilder { TextBody = "plain", HtmlBody = "<b>html</b>" }.ToMessageBody();
            var stream = new MemoryStream();
            message.WriteTo(stream);

            var parsed = Mail_Message.ParseFromByte(stream.ToArray());
            Assert.Equal("主题", parsed.Subject);
            Assert.Equal("plain", parsed.BodyText.Trim());
            Assert.Equal("<b>html</b>", parsed.BodyHtml.Trim());
        }
    }
}
