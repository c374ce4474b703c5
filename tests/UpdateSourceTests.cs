/*
 * Points UpdateSource at a loopback address. One test serves a version with HttpListener and the
 * other leaves the port closed; Check waits up to three seconds for completecallback.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UpdateCheck;
using Xunit;

namespace DSMS.Tests
{
    /// <summary>
    /// The update check at start, pointed at this machine through its VersionAddress.
    /// </summary>
    public class UpdateSourceTests
    {
        /// <summary>
        /// Port 0 makes the system pick a free port, which is released again so that HttpListener
        /// can bind to it.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool Check(UpdateSource updater)
        {
            ManualResetEventSlim called = new ManualResetEventSlim();
            updater.completecallback = called.Set;
            // Started on a pool thread, which has no synchronization context, so WebClient raises
            // the completion on a pool thread while this thread waits.
            Task.Run(() => updater.CheckLatestVersionAsync());
            return called.Wait(3000);
        }

        [Fact]
        public void TheLatestVersionIsRead()
        {
            string address = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                listener.Start();
                Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    byte[] body = System.Text.Encoding.ASCII.GetBytes("1.2.3.4\r\n");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                UpdateSource updater = new UpdateSource { VersionAddress = address + "version.txt" };

                Assert.True(Check(updater));
                Assert.Equal("1.2.3.4", updater.Version);
            }
        }

        [Fact]
        public void AFailedCheckCallsNothing()
        {
            UpdateSource updater = new UpdateSource { VersionAddress = "http://127.0.0.1:" + FreePort() + "/version.txt" };

            // Nothing listens on that port, so the download fails, the callback never runs, Wait
            // times out after 3000 ms, and Version stays null.
            Assert.False(Check(updater));
            Assert.Null(updater.Version);
        }
    }
}
