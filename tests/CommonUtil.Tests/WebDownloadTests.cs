/*
 * Starts a throwaway HTTP server on a loopback port and checks two things. WebDownload must return
 * a response body as a string. A limit passed to its constructor must make a slow request fail
 * with WebException status Timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CommonUtil.Tests
{
    public class WebDownloadTests
    {
        [Fact]
        public void DownloadsAndTimesOut()
        {
            // Binding port 0 makes the OS pick a free port; the probe is stopped so HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // GetContext throws once the using block closes the listener, which ends
                        // this background thread.
                        try { ctx = listener.GetContext(); } catch { return; }
                        // The 3000 ms sleep is far beyond the 500 given to WebDownload below,
                        // which must time out.
                        if (ctx.Request.Url.AbsolutePath == "/slow") Thread.Sleep(3000);
                        byte[] body = Encoding.UTF8.GetBytes("hello " + ctx.Request.Url.AbsolutePath);
                        try { ctx.Response.OutputStream.Write(body, 0, body.Length); ctx.Response.Close(); } catch { }
                    }
                }) { IsBackground = true }.Start();

                Assert.Equal("hello /file", new WebDownload().DownloadString(prefix + "file"));

                var ex = Assert.Throws<WebException>(() => new WebDownload(500).DownloadString(prefix + "slow"));
                Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
            }
        }
    }
}
