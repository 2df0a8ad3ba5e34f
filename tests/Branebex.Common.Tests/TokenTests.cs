/*
 * Checks that a token and timestamp made by TokenCombiner.CreateToken pass CheckTokenBySystemCode,
 * and which error codes the check returns for bad input.
 */
using System;
using Branebex.Common.ServiceToken;
using Xunit;

namespace Branebex.Common.Tests
{
    public class TokenTests
    {
        [Fact]
        public void CreatedTokenPassesTheCheck()
        {
            var token = TokenCombiner.CreateToken("sys", "pwd");
            // A null result means the check passed. The token is upper-cased here, so the check
            // must accept it in that case.
            Assert.Null(TokenCombiner.CheckTokenBySystemCode(token.Token.ToUpper(), "sys", token.TimeStamp, "pwd"));
        }

        [Fact]
        public void BadTokensAreRefused()
        {
            var token = TokenCombiner.CreateToken("sys", "pwd");
            var wrong = TokenCombiner.CheckTokenBySystemCode(token.Token, "sys", token.TimeStamp, "other");
            Assert.Equal(-97, wrong.ErrorCode);
            Assert.Equal("令牌无效", wrong.ErrorMessage);

            var old = DateTime.Now.AddMinutes(-15).ToString("yyyyMMddHHmmss");
            // A timestamp fifteen minutes old gives -98. A wrong password, a null system code or
            // an unparsable time each give -97.
            Assert.Equal(-98, TokenCombiner.CheckTokenBySystemCode(token.Token, "sys", old, "pwd").ErrorCode);
            Assert.Equal(-97, TokenCombiner.CheckTokenBySystemCode(token.Token, null, token.TimeStamp, "pwd").ErrorCode);
            Assert.Equal(-97, TokenCombiner.CheckTokenBySystemCode(token.Token, "sys", "not a time", "pwd").ErrorCode);
        }
    }
}
