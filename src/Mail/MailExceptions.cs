/*
 * Two exception types that add nothing to Exception beyond their names. Each takes a message and,
 * in its second constructor, an inner exception, so the two kinds can be caught apart from each
 * other and from other exceptions.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using LumiSoft.Net;
using LumiSoft.Net.Mail;
using LumiSoft.Net.POP3.Client;

namespace Branebex.Common.Mail
{
    public class SendMailException : Exception
    {
        public SendMailException(string message)
            : base(message)
        { }

        public SendMailException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    public class ReceiveMailException : Exception
    {
        public ReceiveMailException(string message)
            : base(message)
        { }

        public ReceiveMailException(string message, Exception ex)
            : base(message, ex)
        { }
    }
}
