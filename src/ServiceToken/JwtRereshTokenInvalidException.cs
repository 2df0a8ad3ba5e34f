/*
 * Message-only exception, with no state beyond its base class.
 */
using System;

namespace Branebex.Common.ServiceToken
{
    public class JwtRereshTokenInvalidException : Exception
    {
        public JwtRereshTokenInvalidException(string message)
            : base(message)
        {
        }
    }
}
