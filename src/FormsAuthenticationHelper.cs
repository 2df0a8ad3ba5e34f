/*
 * Handles forms-authentication tickets for login, per-request authentication and single sign-on
 * between applications. Login stores the user fields, joined by '|', as ticket UserData in an
 * encrypted cookie. AuthenticateRequest reads that cookie on later requests and turns the UserData
 * into the configured principal through CustomPrincipalFactory, so the field order at login must
 * match what the principal parses. GetTicket sends the current ticket to another system in the
 * query string, and ValidateTitcket on the receiving side decrypts it into a principal.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using System.Linq;

namespace Branebex.Common
{
    public class FormsAuthenticationHelper
    {
        /// <summary>
        /// 登陆时，根据用户名密码等数据得到UserData数据，保存在cookie中
        /// </summary>
        /// <param name="httpContext">当前请求上下文</param>
        /// <param name="cookieName">cookie名称</param>
        /// <param name="luserData">用户数据，第一项为登录ID</param>
        /// <returns>写入cookie成功返回true</returns>
        public bool loginFormsAuthentication(HttpContextBase httpContext, string cookieName, List<string> luserData)
        {
            bool ret = false;
            try
            {
                // The first field becomes the ticket name, and the full list, including it,
                // becomes the UserData. An empty list throws, and the method returns false.
                FormsAuthenticationTicket ticket =
                       new FormsAuthenticationTicket(1,
                           luserData[0],//LogingID
                           DateTime.Now,
                           DateTime.Now.Add(FormsAuthentication.Timeout),
                           false,
                           string.Join("|", luserData));
                string encryptedTicket = FormsAuthentication.Encrypt(ticket);
                HttpCookie cookie = new HttpCookie(cookieName, encryptedTicket);
                cookie.Domain = FormsAuthentication.CookieDomain;
                cookie.Secure = FormsAuthentication.RequireSSL;
                cookie.HttpOnly = true;
                cookie.Path = FormsAuthentication.FormsCookiePath;
                // The cookie expires with the ticket after the configured timeout, so it outlives
                // the browser session even though the ticket is not marked persistent.
                cookie.Expires = ticket.Expiration;
                httpContext.Response.Cookies.Add(cookie);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Call with the unauthenticated-path list on each request. Without a cookie, a request
        /// goes through only if its site-root or application-relative path starts with a listed
        /// prefix or the login URL; otherwise it is redirected to login with its full URL as
        /// targetUrl.
        /// </summary>
        public void AuthenticateRequest(HttpContext httpContext, string cookieName, List<string> l_unvalidateUrl)
        {
            HttpCookie cookie = httpContext.Request.Cookies[cookieName];
            if (cookie == null)
            {
                string rurl = httpContext.Request.Path.ToLower();
                // An open entry is a path prefix, from the site root or from the application root.
                string appUrl = httpContext.Request.AppRelativeCurrentExecutionFilePath.TrimStart('~').ToLower();
                //默认登陆URL可以不认证
                l_unvalidateUrl = l_unvalidateUrl.Concat(new[] { FormsAuthentication.LoginUrl.TrimStart(new char[] { '~' }) }).ToList();
                // Prefixes compare case-insensitively. With the application at /site, a request
                // for /site/public/a.aspx is open under either "/site/public" or "/public".
                if (l_unvalidateUrl.Where(w => rurl.StartsWith(w.ToLower()) || appUrl.StartsWith(w.ToLower())).Count() == 0)
                {
                    httpContext.Response.Redirect(FormsAuthentication.LoginUrl + "?targetUrl=" + httpContext.Server.UrlEncode(httpContext.Request.Url.AbsoluteUri));
                }
            }
            else
            {
                FormsAuthenticationTicket ticket = null;
                try
                {
                    // A ticket that fails to decrypt, decrypts to null or has expired is handled
                    // the same way: the catch deletes the cookie and redirects to login.
                    ticket = FormsAuthentication.Decrypt(cookie.Value) is FormsAuthenticationTicket t && !t.Expired ? t : throw new HttpException("无效的票据");
                }
                catch (Exception)
                {
                    //删除cookie
                    cookie.Expires = DateTime.Now.AddDays(-1);
                    // Re-adding the cookie with a past expiry tells the browser to delete it.
                    httpContext.Response.Cookies.Add(cookie);

                    httpContext.Response.Redirect(FormsAuthentication.LoginUrl);
                    return;
                }

                var data = ticket.UserData;
                FormsIdentity id = new FormsIdentity(ticket);
                var principal = CustomPrincipalFactory.Create(id, data);
                // Later code sees the custom principal through the request's User.
                httpContext.User = principal;
            }
        }

        /// <summary>
        /// 系统跳转引用系统会产生sso认证会话
        /// </summary>
        /// <param name="httpContext">当前请求上下文</param>
        /// <param name="url">跳转的目标地址</param>
        public void GetTicket(HttpContext httpContext, string url)
        {
            // Any failure getting the ticket, such as a user whose identity is not a
            // FormsIdentity, sends ssologin=0 instead. The finally ends the response in every
            // case, so nothing after the redirect is written.
            try
            {
                try
                {
                    var ticket = ((FormsIdentity)httpContext.User.Identity).Ticket;
                    var tick = FormsAuthentication.Encrypt(ticket);
                    httpContext.Response.Redirect(url + "?ssologin=1&ticket=" + HttpUtility.UrlEncode(tick), false);
                }
                catch
                {
                    httpContext.Response.Redirect(url + "?ssologin=0");
                }
            }
            finally
            {
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// 验证SSO会话
        /// </summary>
        /// <param name="httpContext">当前请求上下文</param>
        /// <param name="ticket">加密的票据</param>
        public ICustomPrincipal ValidateTitcket(HttpContext httpContext, string ticket)
        {
            // Decryption succeeds only where the forms-authentication keys match those that
            // encrypted the ticket. A bad, expired or null result returns null instead of
            // throwing.
            FormsAuthenticationTicket ft = null;
            try
            {
                ft = FormsAuthentication.Decrypt(ticket) is FormsAuthenticationTicket t && !t.Expired ? t : throw new HttpException("无效的票据");
            }
            catch (Exception)
            {
                return null;
            }
            var data = ft.UserData;
            FormsIdentity id = new FormsIdentity(ft);
            var principal = CustomPrincipalFactory.Create(id, data);
            return principal;
        }
    }
}
