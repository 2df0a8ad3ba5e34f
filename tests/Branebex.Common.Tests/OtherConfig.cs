/*
 * Lets a test run MailHelper in a fresh AppDomain whose config file holds only the given
 * appSettings. Run writes that file and creates the domain. It then builds an OtherConfig inside
 * the domain, which is why the class derives from MarshalByRefObject, and calls Execute there.
 * Settings already read in the test's own domain cannot leak in, and both the domain and the file
 * are removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Branebex.Common.Mail;

namespace Branebex.Common.Tests
{
    /// <summary>
    /// Runs library code in an AppDomain whose config file holds other appSettings, for code that
    /// reads its settings once per process. Returns "ExceptionType:Message:InnerExceptionType", or
    /// "" when nothing was thrown.
    /// </summary>
    public class OtherConfig : MarshalByRefObject
    {
        public static string Run(Dictionary<string, string> appSettings, string job)
        {
            // The temporary file is overwritten with a document such as
            // <configuration><appSettings><add key="Mail_SMTPPort"
            // value="1"/></appSettings></configuration>.
            var file = Path.GetTempFileName();
            var settings = new XElement("appSettings");
            foreach (var setting in appSettings)
                settings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            new XElement("configuration", settings).Save(file);
            // ApplicationBase is the test output folder so the new domain can load this assembly
            // and the library it calls.
            var domain = AppDomain.CreateDomain("other", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                // The result is a proxy: Execute runs inside the other domain and only its string
                // result crosses back.
                var runner = (OtherConfig)domain.CreateInstanceAndUnwrap(typeof(OtherConfig).Assembly.FullName, typeof(OtherConfig).FullName);
                return runner.Execute(job);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        public string Execute(string job)
        {
            try
            {
                switch (job)
                {
                    case "SendMail": MailHelper.SendMail("a@localhost", "t", "c"); break;
                    case "ReceiveMail": MailHelper.ReceiveMail("a@localhost"); break;
                }
                return "";
            }
            catch (Exception e)
            {
                // With no inner exception the last part is empty, e.g.
                // "SendMailException:message:"; an unknown job name throws nothing and yields "".
                return e.GetType().Name + ":" + e.Message + ":" + e.InnerException?.GetType().Name;
            }
        }
    }
}
