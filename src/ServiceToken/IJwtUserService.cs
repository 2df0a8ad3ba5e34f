/*
 * Generic JWT user contract: T1 is the type of the user ID that is passed in, and T2 is the value
 * that refreshUser returns and that BranebexToken carries.
 */
using System.Collections.Generic;

namespace Branebex.Common.ServiceToken
{
    public interface IJwtUserService<T1, T2>
    {

        List<string> GetFunctionCodeMethod(T1 userId);

        /// <summary>
        ///刷新Token
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        T2 refreshUser(T1 userId);
        BranebexToken<T2> GetToken(string logId,string logPwd);
    }
}
