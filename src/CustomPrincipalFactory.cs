/*
 * Creates the configured ICustomPrincipal implementation by loading the assembly and class named
 * in app settings on each call, then fills it from the identity and the '|'-separated user data.
 */
using System.Security.Principal;
using System.Web.Security;

using System.Configuration;

using System.Web;

namespace Branebex.Common
{
    public class CustomPrincipalFactory
    {
        public static ICustomPrincipal Create(IIdentity id, string data)
        {
            string CustomPrincipanAssembly = ConfigurationManager.AppSettings["CustomPrincipanAssembly"];
            string CustomPrincipanClass = ConfigurationManager.AppSettings["CustomPrincipanClass"];
            var assembly = System.Reflection.Assembly.Load(CustomPrincipanAssembly);
            // CreateInstance returns null when the class name is not found, which makes the next
            // call throw.
            var obj = (ICustomPrincipal)assembly.CreateInstance(CustomPrincipanClass);
            obj.ProcessData(id, data);
            return obj;
        }
    }
}
