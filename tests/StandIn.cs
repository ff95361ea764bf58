using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmMovtoBD.Tests
{
    /// <summary>
    /// Runs the stand-in service (stubs/KNmMovtoWCF) as its own process on a free port of
    /// 127.0.0.1, as ../shared/NOTES.md requires for a dropped session to be seen.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Port;
        Process process;

        public StandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmMovtoWCF.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine(); // the line it prints once it listens
        }

        /// <summary>
        /// Sends the stand-in a signal after some seconds, such as STOP to pause it and CONT to
        /// resume it, from a shell of its own.
        /// </summary>
        public Process Signal(string name, int afterSeconds)
        {
            return Process.Start("sh", "-c \"sleep " + afterSeconds + "; kill -" + name + " " + process.Id + "\"");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
