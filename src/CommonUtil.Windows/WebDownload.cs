/*
 * A WebClient in which each request gets a configurable timeout in milliseconds, 60000 (one
 * minute) unless another value is passed.
 */
using System;
using System.Net;
namespace CommonUtil
{
    /// <summary>
    /// WEB下载，继承WebClient类并为之添加超时参数
    /// </summary>
    public class WebDownload : WebClient
    {
        /// <summary>
        /// 获取或设置请求前将在什么长时间后超时。
        /// </summary>
        public int Timeout { get; set; }

        public WebDownload()
        {
            this.Timeout = 60000;
        }

        public WebDownload(int timeout)
        {
            this.Timeout = timeout;
        }
        protected override WebRequest GetWebRequest(Uri address)
        {
            var r = base.GetWebRequest(address);
            // Each request that WebClient creates takes the current Timeout, so changing it
            // affects later requests.
            r.Timeout = this.Timeout;
            return r;
        }
    }
}
