/*
 * Holds JWT settings, a token response shape, and JwtUser<T>.Current, which turns the signed-in
 * user's Name claim into a cached user object of type T.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Branebex.Common.Cache;
using Branebex.Common.JSON;
using Microsoft.Extensions.DependencyInjection;
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;

namespace Branebex.Common.ServiceToken
{
    public class JwtSettings
    {
        public string Audience { get; set; }
        public string Issuer { get; set; }
        public string Secret { get; set; }
        public int AccessTokenExpiresHour { get; set; }

    }

    public class JwtUser<T>
    {
        /// <summary>
        /// The Name claim must hold a Guid, and the user JSON is cached under uinfo_ plus that
        /// value. On a cache miss GetRefreshUserFunc loads the user by that Guid; a null result
        /// returns default without caching, so the lookup runs again on the next read.
        /// </summary>
        public static T Current
        {
            get
            {
                System.Security.Claims.ClaimsPrincipal claimsPrincipal = HttpHelper.Accessor.HttpContext.User;
                if (claimsPrincipal == null)
                {
                    return default(T);
                }
                var name = claimsPrincipal.FindFirst(ClaimTypes.Name);
                if (name == null)
                {
                    return default(T);
                }
                string userKey = @"uinfo_" + name.Value;
                string strJson = (string)CacheHelper.Get(userKey);
                if (string.IsNullOrEmpty(strJson))
                {
                    // new Guid throws FormatException when the claim value is not a Guid.
                    object objResult = JwtHelper.GetRefreshUserFunc.DynamicInvoke(new Guid(name.Value));
                    if (objResult == null)
                    {
                        return default(T);
                    }
                    strJson = JSON.ConvertJsonToObject.ToJson(objResult);
                    CacheHelper.Add(userKey, strJson);
                }
                // Each read deserializes a new copy, so changes to the returned object never reach
                // the cache.
                return JSON.ConvertJsonToObject.ToObject<T>(strJson);
            }
        }
    }

    public class BranebexToken<T>
    {
        public string Token { get; set; }
        public long TokenTime { get; set; }
        public T UserObj { get; set; }
    }

   
}
