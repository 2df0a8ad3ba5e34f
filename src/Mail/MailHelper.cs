/*
 * Sends HTML mail over SMTP with System.Net.Mail and downloads every message in a POP3 mailbox
 * with LumiSoft, with both using one account read from appSettings. The static fields at the
 * bottom are filled once from configuration. SendMail and ReceiveMail check these fields and fill
 * a missing port or SSL flag with a default. They write that default back into the shared field,
 * so later calls reuse it. A missing host or missing credentials raise SendMailException before
 * any network work starts.
 */
using Branebex.Common.Utility;
using LumiSoft.Net.Mail;
using LumiSoft.Net.POP3.Client;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Branebex.Common.Mail
{
    public class MailHelper
    {
        /// <summary>
        /// 默认STMP端口
        /// </summary>
        private const int _DEFAULT_SMTP_PORT = 25;
        /// <summary>
        /// 默认POP3端口
        /// </summary>
        private const int _DEFAULT_POP3_PORT = 110;

        /// <summary>
        /// 发送发件人邮箱
        /// </summary>
        /// <returns></returns>
        private static string GetSenderEmail()
        {
            string str = smtpHost.Substring(smtpHost.IndexOf('.') + 1);
            return userName + "@" + str;
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="receiver">收件人邮件</param>
        /// <param name="title">标题</param>
        /// <param name="content">主体内容</param>
        public static void SendMail(string receiver, string title, string content)
        {
            if (string.IsNullOrEmpty(smtpHost))
            {
                throw new SendMailException("请指定发送邮件的STMP服务器地址。");
            }
            // A port setting that is absent or not an integer reaches here as null, because
            // ParseStrTo returns null for both, so 25 is used; the SSL flag falls back to false
            // the same way.
            if (smtpPort == null)
            {
                smtpPort = _DEFAULT_SMTP_PORT;
            }
            if(smtpIsSSL == null)
            {
                smtpIsSSL = false;
            }
            if ((string.IsNullOrEmpty(userName)) || (string.IsNullOrEmpty(password)))
            {
                throw new SendMailException("请指定发送邮件的账号和密码。");
            }

            // Receiver and sender addresses are parsed while the message is built, outside the try
            // block, so a malformed address surfaces as the framework's own exception rather than
            // as SendMailException.
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            msg.From = new System.Net.Mail.MailAddress(GetSenderEmail());
            msg.To.Add(receiver);
            msg.Subject = title;
            msg.IsBodyHtml = true;//是否为HTML格式
            msg.Body = content;

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(smtpHost, smtpPort.Value);
            //设置为安全验证连接   
            smtp.EnableSsl = smtpIsSSL.Value;
            //通过代码进行身份验证   
            smtp.Credentials = new System.Net.NetworkCredential(userName, password);
            // Only failures raised by Send are wrapped, and the original error is kept as
            // InnerException.
            try
            {
                smtp.Send(msg);
            }
            catch (Exception e)
            {
                throw new SendMailException("邮件发送失败，详情请参考InnerException", e);
            }
        }

        /// <summary>
        /// 接收邮件
        /// </summary>
        /// <param name="mailAddress">邮箱地址</param>
        /// <returns>邮件内容列表</returns>
        public static List<Mail_Message> ReceiveMail(string mailAddress)
        {
            if (string.IsNullOrEmpty(popHost))
            {
                throw new SendMailException("请指定发送邮件的POP3服务器地址。");
            }
            if (popPort == null)
            {
                popPort = _DEFAULT_POP3_PORT;
            }
            if (popIsSSL == null)
            {
                popIsSSL = false;
            }
            if ((string.IsNullOrEmpty(userName)) || (string.IsNullOrEmpty(password)))
            {
                throw new SendMailException("请指定接收邮件的账号和密码。");
            }
            List<Mail_Message> lstEmail = new List<Mail_Message>();
            // Connect and Login run outside any try block, so network or login errors propagate
            // unwrapped; the using block disposes the client whether or not reading succeeds.
            using (POP3_Client pop3 = new POP3_Client())
            {
                pop3.Connect(popHost, popPort.Value, popIsSSL.Value);
                pop3.Login(userName, password);

                POP3_ClientMessageCollection messages = pop3.Messages;
                // Each message on the server is downloaded in full and parsed, in collection
                // order; nothing here marks messages for deletion.
                for (int i = 0; i < messages.Count; i++)
                {
                    POP3_ClientMessage message = messages[i];
                    Mail_Message mail = Mail_Message.ParseFromByte(message.MessageToByte());
                    lstEmail.Add(mail);
                }
            }

            return lstEmail;
        }


        //读取配置文件的值
        static string smtpHost = ConfigurationManager.AppSettings["Mail_SMTPServer"];
        /// <summary>
        /// Static initializers run once, when the class is first used, so later changes to
        /// appSettings are not seen by these fields.
        /// </summary>
        static int? smtpPort = ConfigurationManager.AppSettings["Mail_SMTPPort"].ParseStrTo<int>();
        static bool? smtpIsSSL = ConfigurationManager.AppSettings["Mail_SMTPIsSSL"].ParseStrTo<bool>();

        static string popHost = ConfigurationManager.AppSettings["Mail_Pop3Server"];
        static int? popPort = ConfigurationManager.AppSettings["Mail_Pop3Port"].ParseStrTo<int>();
        static bool? popIsSSL = ConfigurationManager.AppSettings["Mail_Pop3IsSSL"].ParseStrTo<bool>();

        static string userName = ConfigurationManager.AppSettings["Mail_UserName"];
        static string password = ConfigurationManager.AppSettings["Mail_Password"];
    }
}
