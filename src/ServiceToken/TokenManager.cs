/*
 * Issues and verifies MD5-based service tokens. CreateToken hashes the system code, the password
 * and a local-time yyyyMMddHHmmss stamp. The caller sends the token, code and stamp back, and
 * CheckTokenBySystemCode recomputes the hash. Verification checks the stamp's age first and then
 * the hash, returning null on success or a TokenError carrying -97 (format, code or hash) or -98
 * (expired).
 */
using System;
using System.Globalization;
using System.Web;
using Branebex.Common.Utility;

namespace Branebex.Common.ServiceToken
{
    [Serializable]
    public class TokenCombiner
    {
        /// <summary>
        /// 生成TOKEN
        /// </summary>
        /// <param name="systemCode">调用系统的代码</param>
        /// <param name="password">由该系统对应的密码</param>
        public static TokenView CreateToken(string systemCode, string password)
        {
            string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            var result = new TokenView();
            // The concatenation order must match CheckTokenBySystemCode exactly, or no token will
            // verify.
            string tokenStr = systemCode + password + timeStamp;
            result.Token = StringEx.MD5(tokenStr);
            result.TimeStamp = timeStamp;
            return result;
        }

        private static TokenError CheckTimeStamp(string timeStamp)
        {
            DateTime targetTime;
            // Culture-dependent DateTime.TryParse is tried first, before the exact fourteen-digit
            // format that CreateToken produces.
            if (!DateTime.TryParse(timeStamp, out targetTime))
            {
                if (!DateTime.TryParseExact(timeStamp, "yyyyMMddHHmmss",
                    CultureInfo.CurrentCulture, DateTimeStyles.None, out targetTime)) return new TokenError(-97, "时间戳格式错误");
            }
            var ts = DateTime.Now - targetTime;
            // Accepted ages run from one minute in the future to just under fifteen minutes old: a
            // stamp from 10:00:00 passes at 10:14:59 and fails at 10:15:00.
            if (ts.TotalMinutes >= 15 || ts.TotalMinutes < -1)
            {
                return new TokenError(-98, "令牌超时。");
            }
            return null;
        }

        /// <summary>
        /// 检查token令牌
        /// </summary>
        /// <param name="sysPwd">该系统对应的密码</param>
        public static TokenError CheckTokenBySystemCode(string token, string systemCode, string timeStamp, string sysPwd)
        {
            TokenError err = CheckTimeStamp(timeStamp);
            if (err != null)
            {
                return err;
            }

            if (systemCode == null) return new TokenError(-97, "系统代码验证失败");
            string tokenString = systemCode + sysPwd + timeStamp;
            string lToken = StringEx.MD5(tokenString);
            // The comparison ignores letter case; a null token throws NullReferenceException.
            if (lToken.ToUpper() != token.ToUpper())
            {
                //错误的令牌标记
                return new TokenError(-97, "令牌无效");
            }
            return null;
        }
    }

    /// <summary>
    /// 令牌错误
    /// </summary>
    public class TokenError
    {
        /// <summary>
        /// 创建实体类
        /// </summary>
        public TokenError(int code, string message)
        {
            ErrorCode = code;
            ErrorMessage = message;
        }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    /// <summary>
    /// 令牌返回的数据模型
    /// </summary>
    public class TokenView
    {
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 生成令牌时间戳
        /// </summary>
        public string TimeStamp { get; set; }
    }
}
