using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExtraBackup.Tests
{
    /// <summary>
    /// A real FTP server on a free loopback port: Debian's pyftpdlib, with one user.
    /// </summary>
    public class FtpServer : IDisposable
    {
        public const string User = "eb";
        public const string Password = "secret";
        public readonly int Port;
        public readonly string Root;
        private readonly Process process;

        public FtpServer()
            : this(FreePort(), TestRegistry.NewFolder(), Password)
        {
        }

        public FtpServer(int port, string root, string password)
        {
            Port = port;
            Root = root;
            // -w lets the user write, which uploads need. -d sets the root folder the tests look
            // into.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u {1} -P {2} -w -d \"{3}\"", Port, User, password, Root))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            // Both output pipes are read so a full pipe never blocks the server.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            DateTime end = DateTime.Now.AddSeconds(20);
            // This polls until the port accepts connections. After 20 seconds the filter fails and
            // the SocketException propagates.
            while (true)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The system picks a free loopback port. It is released before return, so nothing listens
        /// on it until it is used.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            // Waiting for exit frees the port before a new server reuses it, as in the FTP restore
            // test.
            process.WaitForExit();
        }
    }
}
