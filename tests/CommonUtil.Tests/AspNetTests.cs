/*
 * Runs ASP.NET pages in an application domain of their own, so that tests can drive forms
 * authentication and the GridView and edit-window builders. Host lazily creates that domain once,
 * from a temporary folder holding copies of the test DLLs and a web.config that sends every .ashx
 * request to AuthHandler; DBHelperExtTests shares the same Host. Each AspNetHost call crosses into
 * that domain, where Worker sends a request with an optional Cookie header through HttpRuntime and
 * collects the body followed by the response headers. The sign-in test carries the cookie from one
 * response into the next request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace CommonUtil.Tests
{
    /// <summary>The pages of the test application: they call the library as a web page would.</summary>
    public class AuthHandler : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            // The path is trimmed of slashes so that "/signin.ashx" matches. Any other .ashx name,
            // such as who.ashx, only reports the current identity.
            switch (context.Request.Path.Trim('/'))
            {
                case "signin.ashx": FormAuthService.SignIn("alice", true, new[] { "admin", "dev" }); break;
                case "signout.ashx": FormAuthService.SignOut(); break;
            }
            // Mono's FormsIdentity.Name and IsAuthenticated recurse without end: read the ticket itself
            var id = context.User == null ? null : context.User.Identity as FormsIdentity;
            // Writes "name|userdata|expiry date". After sign-in, the test expects
            // "alice|admin,dev|" followed by the date 30 days ahead.
            context.Response.Write(id == null ? "anonymous" : id.Ticket.Name + "|" + id.Ticket.UserData + "|" + id.Ticket.Expiration.ToString("yyyy-MM-dd"));
        }
    }

    /// <summary>Runs in the application's own AppDomain.</summary>
    public class AspNetHost : MarshalByRefObject
    {
        /// <summary>
        /// A SimpleWorkerRequest for one page with an empty query string. It injects the given
        /// Cookie header and records each response header as a "Name: value" line.
        /// </summary>
        class Worker : SimpleWorkerRequest
        {
            readonly string cookie;
            public readonly List<string> Headers = new List<string>();
            public Worker(string page, string cookie, TextWriter output) : base(page, "", output) { this.cookie = cookie; }
            public override string GetKnownRequestHeader(int index)
            {
                // HeaderCookie is the known-header index for Cookie. Returning the test's
                // "name=value" string there lets forms authentication read the ticket.
                return index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);
            }
            public override void SendKnownResponseHeader(int index, string value)
            {
                // Set-Cookie may arrive as either a known or an unknown header. Both overrides use
                // the same "Name: value" form, so the test's "Set-Cookie: " prefix search finds it
                // either way.
                Headers.Add(GetKnownResponseHeaderName(index) + ": " + value);
            }
            public override void SendUnknownResponseHeader(string name, string value) { Headers.Add(name + ": " + value); }
        }

        public string[] Get(string page, string cookie)
        {
            var body = new StringWriter();
            var worker = new Worker(page, cookie, body);
            HttpRuntime.ProcessRequest(worker);
            // The body goes first, so callers read element 0 for the page output and the rest for
            // headers.
            worker.Headers.Insert(0, body.ToString());
            return worker.Headers.ToArray();
        }

        /// <summary>
        /// Read inside the application domain, because only there does the forms configuration from
        /// web.config apply.
        /// </summary>
        public string CookieName() { return FormsAuthentication.FormsCookieName; }

        public string Grid(bool ignoreEmptyComment)
        {
            var cols = DBHelperExtTests.Columns();
            // Adds an int field "level" whose comment 级别 and value list "1=低,2=高" the test expects
            // to come out as a level_new column showing 高 for the value 2.
            cols.Rows.Add("5", "level", "int(4)", "False", "True", "", "级别", "1=低,2=高", null, null, "readonly", null);
            var data = DBHelperExtTests.Data();
            data.Columns.Add("level", typeof(int));
            data.Rows[0]["level"] = 2;
            var gv = new GridView();
            // The link format is filled with the key value, and the test expects id 7 rendered as
            // a link to ?id=7.
            bool ok = DBHelper_ext.UseFieldCommentToAssembleGridview(cols, data, ref gv, "<a href=\"?id={0}\">{0}</a>", ignoreEmptyComment);
            var html = new StringWriter();
            gv.RenderControl(new HtmlTextWriter(html));
            // Joins five parts with "|": the result flag, the "header:field" list, the data key
            // names, whether memo is still in the data, and the rendered HTML.
            return string.Join("|", ok, string.Join(",", gv.Columns.Cast<BoundField>().Select(f => f.HeaderText + ":" + f.DataField)),
                string.Join(",", gv.DataKeyNames), data.Columns.Contains("memo"), html);
        }

        public string[] EditWindow(DBHelper_ext.Op_Mode mode, bool withData, bool broken)
        {
            var cols = DBHelperExtTests.Columns();
            // Removing op_view gives the builder a column table it should reject, and the test
            // expects False and a failure message.
            if (broken) cols.Columns.Remove("op_view");
            string html, json;
            bool ok = DBHelper_ext.BuildTableDataEditWindow(cols, withData ? DBHelperExtTests.Data() : null, mode, out html, out json);
            return new[] { ok.ToString(), html, json };
        }
    }

    /// <summary>System.Web's runtime (HttpUtility too) stays out of the test AppDomain: it would take over the configuration there.</summary>
    public class AspNetTests
    {
        internal static readonly Lazy<AspNetHost> Host = new Lazy<AspNetHost>(() =>
        {
            // A random temporary folder serves as the application root. The DLLs go under bin,
            // where ASP.NET loads an application's assemblies from.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
            // Forms authentication is on, and every .ashx path maps to AuthHandler, so who.ashx
            // needs no file of its own.
            File.WriteAllText(Path.Combine(dir, "web.config"), @"<configuration><system.web>
<authentication mode=""Forms"" />
<httpHandlers><add verb=""*"" path=""*.ashx"" type=""CommonUtil.Tests.AuthHandler, CommonUtil.Tests"" /></httpHandlers>
</system.web></configuration>");
            // Creates the application domain and returns a proxy to the AspNetHost inside it; this
            // works because AspNetHost derives from MarshalByRefObject.
            return (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", dir);
        });

        [Fact]
        public void SignInSetsTheFormsCookieAndSignOutClearsIt()
        {
            var host = Host.Value;
            string name = host.CookieName();

            string[] signIn = host.Get("signin.ashx", "");
            // Single requires exactly one Set-Cookie header for the forms cookie.
            string setCookie = signIn.Single(h => h.StartsWith("Set-Cookie: " + name + "="));
            // Keeps only "name=value" before the first ';', which is what the next request sends
            // back.
            string cookie = setCookie.Substring("Set-Cookie: ".Length).Split(';')[0];
            string expiry = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            // The test expects the expires attribute 30 days ahead, in UTC, written as weekday,
            // day, month and year.
            Assert.Contains("expires=" + DateTime.Now.AddDays(30).ToUniversalTime().ToString("ddd, dd MMM yyyy"), setCookie);
            Assert.Equal("alice|admin,dev|" + expiry, host.Get("who.ashx", cookie)[0]);

            string[] signOut = host.Get("signout.ashx", cookie);
            string cleared = signOut.Single(h => h.StartsWith("Set-Cookie: " + name + "="));
            // Signing out is expected to send the forms cookie back with an empty value.
            Assert.Equal(name + "=", cleared.Substring("Set-Cookie: ".Length).Split(';')[0]);
            Assert.Equal("anonymous", host.Get("who.ashx", "")[0]);
        }

        [Fact]
        public void GridviewFromColumnComments()
        {
            // The first four parts hold True, the bound columns, the key "id", and False for memo,
            // which the test expects removed from the data because its op_list is "hide".
            string[] grid = Host.Value.Grid(true).Split('|');
            Assert.Equal(new[] { "True", "编号:id,状态:status,级别:level_new", "id", "False" }, grid.Take(4));
            // Status value B is shown as 乙 and level 2 as 高, right after the linked id.
            Assert.Contains("<td><a href=\"?id=7\">7</a></td><td>乙</td><td>高</td>", grid[4]);
            // The data's memo value is "<x>", so any encoded "x&gt;" in the HTML would mean memo
            // had been rendered.
            Assert.DoesNotContain("x&gt;", grid[4]);

            // With ignoreEmptyComment false, note stays, and its header falls back to the field
            // name because its comment is empty.
            grid = Host.Value.Grid(false).Split('|');
            Assert.Equal("编号:id,状态:status,note:note,级别:level_new", grid[1]);
            Assert.Contains("<td><a href=\"?id=7\">7</a></td><td>乙</td><td>n</td><td>高</td>", grid[4]);
        }
    }
}
