/*
 * Message-only exception; the message is its sole state.
 */
using System;

namespace Branebex.Common.ServiceToken
{
    public class TokenLoginFailureException : Exception
    {
        public TokenLoginFailureException(string message)
            : base(message)
        {
        }
    }
}
