/*
 * Carries a numeric Code with the message; Code stays -1 unless a constructor sets it, and the
 * identity filter throws -1 for authentication and -2 for scope failures.
 */
using System;

namespace Branebex.Common.ServiceToken.ApiIdentity
{
    public class ServiceException : Exception
    {
        public int Code { get; set; } = -1;
        public ServiceException()
        { }
        public ServiceException(int code)
        {
            this.Code = code;
        }
        public ServiceException(string message) : base(message)
        { }
        public ServiceException(int code, string message) : base(message)
        {
            this.Code = code;
        }
    }
}
