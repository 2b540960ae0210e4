using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Xunit;

namespace CommonUtil.Tests
{
    /// <summary>The pages of the test application: they call the library as a web page would.</summary>
    public class AuthHandler : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            switch (context.Request.Path.Trim('/'))
            {
                case "signin.ashx": FormAuthService.SignIn("alice", true, new[] { "admin", "dev" }); break;
                case "signout.ashx": FormAuthService.SignOut(); break;
            }
            // Mono's FormsIdentity.Name and IsAuthenticated recurse without end: read the ticket itself
            var id = context.User == null ? null : context.User.Identity as FormsIdentity;
            context.Response.Write(id == null ? "anonymous" : id.Ticket.Name + "|" + id.Ticket.UserData + "|" + id.Ticket.Expiration.ToString("yyyy-MM-dd"));
        }
    }

    /// <summary>Runs in the application's own AppDomain.</summary>
    public class AspNetHost : MarshalByRefObject
    {
        class Worker : SimpleWorkerRequest
        {
            readonly string cookie;
            public readonly List<string> Headers = new List<string>();
            public Worker(string page, string cookie, TextWriter output) : base(page, "", output) { this.cookie = cookie; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);
            }
            public override void SendKnownResponseHeader(int index, string value)
            {
                Headers.Add(GetKnownResponseHeaderName(index) + ": " + value);
            }
            public override void SendUnknownResponseHeader(string name, string value) { Headers.Add(name + ": " + value); }
        }

        public string[] Get(string page, string cookie)
        {
            var body = new StringWriter();
            var worker = new Worker(page, cookie, body);
            HttpRuntime.ProcessRequest(worker);
            worker.Headers.Insert(0, body.ToString());
            return worker.Headers.ToArray();
        }

        public string CookieName() { return FormsAuthentication.FormsCookieName; }
    }

    public class AspNetTests
    {
        [Fact]
        public void SignInSetsTheFormsCookieAndSignOutClearsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
            File.WriteAllText(Path.Combine(dir, "web.config"), @"<configuration><system.web>
<authentication mode=""Forms"" />
<httpHandlers><add verb=""*"" path=""*.ashx"" type=""CommonUtil.Tests.AuthHandler, CommonUtil.Tests"" /></httpHandlers>
</system.web></configuration>");
            var host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", dir);
            string name = host.CookieName();

            string[] signIn = host.Get("signin.ashx", "");
            string setCookie = signIn.Single(h => h.StartsWith("Set-Cookie: " + name + "="));
            string cookie = setCookie.Substring("Set-Cookie: ".Length).Split(';')[0];
            string expiry = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            Assert.Contains("expires=" + DateTime.Now.AddDays(30).ToUniversalTime().ToString("ddd, dd MMM yyyy"), setCookie);
            Assert.Equal("alice|admin,dev|" + expiry, host.Get("who.ashx", cookie)[0]);

            string[] signOut = host.Get("signout.ashx", cookie);
            string cleared = signOut.Single(h => h.StartsWith("Set-Cookie: " + name + "="));
            Assert.Equal(name + "=", cleared.Substring("Set-Cookie: ".Length).Split(';')[0]);
            Assert.Equal("anonymous", host.Get("who.ashx", "")[0]);
        }
    }
}
