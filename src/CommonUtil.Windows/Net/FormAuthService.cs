/*
 * Signs users in and out with ASP.NET forms authentication, keeping the user's roles inside an
 * encrypted ticket cookie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using System.Web;
namespace CommonUtil
{
    /// <summary>
    /// 使用FormAuthentication加密验证功能
    /// </summary>
    public class FormAuthService
    {
        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="createPersistentCookie">是否记住密码</param>
        /// <param name="roles">角色列表</param>
        public static void SignIn(string userName, bool createPersistentCookie, IEnumerable<string> roles)
        {
            // Roles become one comma-separated string stored as the ticket's user data, so Admin
            // and Editor give Admin,Editor.
            string roleString = string.Join(",", roles);
            var ticket = new FormsAuthenticationTicket(
                1,
                userName, //user id
                DateTime.Now,
                DateTime.Now.AddDays(30),  // expiry
                createPersistentCookie,
                roleString,
                "/");

            var cookie = new HttpCookie(FormsAuthentication.FormsCookieName,
                                        FormsAuthentication.Encrypt(ticket));
            // Only a persistent ticket gives the cookie an expiry, 30 days after sign-in;
            // otherwise it is a session cookie.
            if (ticket.IsPersistent) { cookie.Expires = ticket.Expiration; }

            // Requires HttpContext.Current, so it must run inside a web request.
            HttpContext.Current.Response.Cookies.Add(cookie);
        }
        /// <summary>
        /// 退出
        /// </summary>
        public static void SignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}
