// Stand-in for LumiSoft.Net's POP3 client and mail message parser, which no registry serves:
// the POP3 session is handed on to MailKit's Pop3Client and the parsing to MimeKit.
using System;
using System.IO;
using MimeKit;

namespace LumiSoft.Net.POP3.Client
{
    public class POP3_Client : IDisposable
    {
        private readonly MailKit.Net.Pop3.Pop3Client client = new MailKit.Net.Pop3.Pop3Client();

        public void Connect(string host, int port, bool ssl)
        {
            client.Connect(host, port, ssl);
        }

        public void Login(string userName, string password)
        {
            client.Authenticate(userName, password);
        }

        public POP3_ClientMessageCollection Messages
        {
            get { return new POP3_ClientMessageCollection(client); }
        }

        public void Dispose()
        {
            if (client.IsConnected)
            {
                client.Disconnect(true);
            }
            client.Dispose();
        }
    }

    public class POP3_ClientMessageCollection
    {
        private readonly MailKit.Net.Pop3.Pop3Client client;

        internal POP3_ClientMessageCollection(MailKit.Net.Pop3.Pop3Client client)
        {
            this.client = client;
        }

        public int Count
        {
            get { return client.Count; }
        }

        public POP3_ClientMessage this[int index]
        {
            get { return new POP3_ClientMessage(client, index); }
        }
    }

    public class POP3_ClientMessage
    {
        private readonly MailKit.Net.Pop3.Pop3Client client;
        private readonly int index;

        internal POP3_ClientMessage(MailKit.Net.Pop3.Pop3Client client, int index)
        {
            this.client = client;
            this.index = index;
        }

        public byte[] MessageToByte()
        {
            using (var stream = client.GetStream(index))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

namespace LumiSoft.Net.Mail
{
    /// <summary>
    /// Only the subject and the text and HTML bodies are carried over from the MimeKit message.
    /// LumiSoft's Mail_Message also exposes headers such as sender and recipients, which this stub
    /// drops.
    /// </summary>
    public class Mail_Message
    {
        public string Subject { get; private set; }
        public string BodyText { get; private set; }
        public string BodyHtml { get; private set; }

        public static Mail_Message ParseFromByte(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var message = MimeMessage.Load(stream);
                return new Mail_Message { Subject = message.Subject, BodyText = message.TextBody, BodyHtml = message.HtmlBody };
            }
        }
    }
}
