/*
 * Action filter that authenticates a calling system by its auth-system and auth-key headers, then
 * checks that system's scopes against those given on the attribute. Each failure throws
 * ServiceException instead of setting a result, so the request ends with that exception.
 */
using Branebex.Common.Encoder.DES;
using Branebex.Common.ServiceToken.ApiIdentity.Model;
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branebex.Common.ServiceToken.ApiIdentity
{
    public class ApiIdentityAttribute : ActionFilterAttribute
    {
        public List<string> ScopeList { get; set; }
        public ApiIdentityAttribute(params string[] scopes)
        {
            ScopeList = scopes.ToList();
        }
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // Does nothing until AddApiIdentity has run.
            if (!ApiIdentityHelper.IsStarted)
            {
                return;
            }
            var systemService = (ISystemService)HttpHelper.GetService(ApiIdentityHelper.SystemServiceType);
            List<SystemModel> systemList = systemService.GetSystemList();
            string systemID = context.HttpContext.Request.Headers["auth-system"].ToString();
            // An unknown system and a system with no secret both leave the key empty and fail with
            // code -1.
            string authOriginKey = systemList.Where(x => x.SystemID == systemID)?.FirstOrDefault()?.Secret;
            if (string.IsNullOrEmpty(authOriginKey))
            {
                throw new ServiceException(-1, "无效的auth-system");
            }
            DesAccessor desHelper = new DesAccessor();
            // The first 8 UTF-8 bytes of the secret act as both DES key and IV, so the caller must
            // encrypt with those same bytes.
            byte[] keyBytes = Encoding.UTF8.GetBytes(authOriginKey).Take(8).ToArray();
            byte[] ivByte = keyBytes;
            string authKey = context.HttpContext.Request.Headers["auth-key"].ToString();
            string authDecryptStr = desHelper.Decrypt(authKey, keyBytes, ivByte);
            // The decrypted text must be exactly the system ID and a timestamp joined by |, the
            // timestamp ordered month, four-digit year, day, minute, hour, second; empty pieces
            // from repeated | are dropped before counting.
            var authSplit = authDecryptStr.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (authSplit.Length != 2 || authSplit[0] != systemID || !DateTime.TryParseExact(authSplit[1], "MMyyyyddmmHHss", null, System.Globalization.DateTimeStyles.None, out DateTime sendTime))
            {
                throw new ServiceException(-1, "无效auth-key");
            }
            // The difference is absolute against local time, so timestamps up to 5 minutes in the
            // past or in the future both pass.
            double passTime = Math.Abs(DateTime.Now.Subtract(sendTime).TotalMinutes);
            if (passTime > 5)
            {
                throw new ServiceException(-1, "auth-key访问超时，请重新生成auth-key");
            }
            List<string> systemScopeList = systemService.GetScopeList(systemID);
            // One shared scope is enough; an attribute given no scopes rejects every caller with
            // code -2.
            var intersect = systemScopeList.Intersect(ScopeList);
            if (intersect.Count() == 0)
            {
                throw new ServiceException(-2, "未授权的操作。");
            }
        }
    }
}
