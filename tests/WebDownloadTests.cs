/*
 * Serves a 5000-byte file from a local HttpListener on a background thread and runs WebDownload
 * against it three times: a good download, a 404, and a download into a folder that does not
 * exist. Download starts each transfer with Begin and blocks on a ManualResetEvent. The event
 * callback sets it on etComplete or etFailed, so results are read only after a download ends. The
 * server thread answers three requests and is joined at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CoreLib.Tests
{
    public class WebDownloadTests
    {
        [Fact]
        public void DownloadDeliversAServedFileOrFails()
        {
            // Port 0 makes the system pick a free port. Its number is read and the probe stopped,
            // so that HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            byte[] body = new byte[5000];
            for (int i = 0; i < body.Length; i++)
            {
                // Each index times 13 is cut to a byte; for example, i = 20 gives 260, stored as
                // 4. The varied pattern makes a misplaced chunk show up in the comparison.
                body[i] = (byte)(i * 13);
            }
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Thread serving = new Thread(() =>
            {
                // The count matches the three Download calls below, so the Join at the end returns
                // once each has been answered.
                for (int requests = 0; requests < 3; requests++)
                {
                    HttpListenerContext context = server.GetContext();
                    if (context.Request.Url.AbsolutePath == "/patch.bin")
                    {
                        // The length is sent before the body, and the test then expects that
                        // length in FileSize.
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            serving.Start();

            string local = Path.Combine(TempFolder.New(), "patch.bin");
            List<WebDownload.EventType> events = new List<WebDownload.EventType>();
            WebDownload download = Download(url + "patch.bin", local, events);
            Assert.Equal(WebDownload.EventType.etBegin, events[0]);
            Assert.Equal(WebDownload.EventType.etComplete, events[events.Count - 1]);
            Assert.Equal(body.Length, download.FileSize);
            Assert.Equal(body.Length, download.BytesDownloaded);
            Assert.Equal(body, File.ReadAllBytes(local));

            events.Clear();
            WebDownload missing = Download(url + "missing.bin", local + ".missing", events);
            // A 404 gives a single event, etFailed, with no etBegin before it, and leaves the
            // exception in LastException.
            Assert.Equal(WebDownload.EventType.etFailed, Assert.Single(events));
            Assert.NotNull(missing.LastException);

            // The connection succeeds but the local file cannot be written.
            events.Clear();
            WebDownload unwritable = Download(url + "patch.bin", Path.Combine(local + ".missing", "patch.bin"), events);
            // The folder local + ".missing" was never created, so the download fails as a
            // DirectoryNotFoundException with etFailed as the last event.
            Assert.Equal(WebDownload.EventType.etFailed, events[events.Count - 1]);
            Assert.IsType<DirectoryNotFoundException>(unwritable.LastException);
            serving.Join();
            server.Close();
        }

        /// <summary>
        /// Runs a download and waits for its etComplete or etFailed event.
        /// </summary>
        static WebDownload Download(string remotePath, string localPath, List<WebDownload.EventType> events)
        {
            ManualResetEvent ended = new ManualResetEvent(false);
            WebDownload download = new WebDownload(remotePath, localPath, eventType =>
            {
                events.Add(eventType);
                if (eventType == WebDownload.EventType.etComplete || eventType == WebDownload.EventType.etFailed)
                {
                    ended.Set();
                }
            });
            download.Begin();
            // A download that never ends fails this assert after 30 seconds instead of hanging the
            // test.
            Assert.True(ended.WaitOne(30000));
            return download;
        }
    }
}
