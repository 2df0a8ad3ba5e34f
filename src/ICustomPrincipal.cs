/*
 * Extends IPrincipal with settable user ID, login and name, plus ProcessData taking an identity
 * and a string.
 */
using System;
using System.Security.Principal;

namespace Branebex.Common {    

    public interface ICustomPrincipal:IPrincipal {
           
        Guid UserID { get; set; }

        string LoginID { get; set; }

        string Name {get;set;}

        void ProcessData(IIdentity id,string data);
        

    }
}
