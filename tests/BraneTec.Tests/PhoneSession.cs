using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BraneTec.Tests
{
    /// <summary>
    /// The server stand-in, started once for the tests that use it, as the README starts it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly List<string> _output = new();

        public ServerFixture()
        {
            Folder = Directory.CreateTempSubdirectory("wfm-tests-").FullName;
            var certDir = Environment.GetEnvironmentVariable("SSL_CERT_FILE") is { } cert && File.Exists(cert)
                ? Path.GetDirectoryName(cert)
                : Path.Combine(Folder, "cert");
            Run("bash", $"\"{Path.Combine(Root, "stubs", "setup-cert.sh")}\" \"{certDir}\"").WaitForExit();
            CertFile = Path.Combine(certDir, "cert.pem");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            _server = Run("dotnet", $"\"{Build("Server")}\" --urls {Url} --state \"{Path.Combine(Folder, "pins.json")}\"",
                ("Kestrel__Certificates__Default__Path", CertFile),
                ("Kestrel__Certificates__Default__KeyPath", Path.Combine(certDir, "key.pem")));
            _server.OutputDataReceived += (_, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            _server.BeginOutputReadLine();
            var count = -1;
            for (var i = 0; i < 200 && (count <= 0 || count != QrCount()); i++)
            {
                count = QrCount();
                Thread.Sleep(300);
            }
        }

        public static string Root { get; } = FindRoot();

        public string Folder { get; }

        public string CertFile { get; }

        public string Url { get; }

        /// <summary>The registration QR text the server printed for the person.</summary>
        public string Qr(string firstName)
        {
            lock (_output)
                return _output.First(l => l.StartsWith($"QR {firstName} ")).Split(": ", 2)[1];
        }

        public void Dispose()
        {
            _server.Kill(true);
            _server.WaitForExit();
        }

        private int QrCount()
        {
            lock (_output)
                return _output.Count(l => l.StartsWith("QR "));
        }

        /// <summary>The built program of a stand-in project, in the configuration the tests were built in.</summary>
        public static string Build(string project)
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;
            return Path.Combine(Root, "stubs", project, "bin", configuration, "net10.0", project + ".dll");
        }

        public static Process Run(string file, string arguments, params (string Name, string Value)[] environment)
        {
            var start = new ProcessStartInfo(file, arguments)
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8, StandardInputEncoding = new UTF8Encoding(false)
            };
            foreach (var (name, value) in environment)
                start.Environment[name] = value;
            var process = Process.Start(start)!;
            process.ErrorDataReceived += (_, _) => { };
            process.BeginErrorReadLine();
            return process;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx")))
                dir = dir.Parent!;
            return dir.FullName;
        }
    }

    /// <summary>
    /// One start of the phone stand-in, with its own data folder, typed into as the README says.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        private readonly Process _phone;

        public PhoneSession(ServerFixture server, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("wfm-phone-").FullName;
            _phone = ServerFixture.Run("dotnet", $"\"{ServerFixture.Build("Phone")}\"",
                ("XDG_DATA_HOME", DataFolder), ("SSL_CERT_FILE", server.CertFile));
        }

        public string DataFolder { get; }

        /// <summary>Types one command and returns what the phone prints for it, up to the end of the screen.</summary>
        public string Send(string command)
        {
            _phone.StandardInput.WriteLine(command);
            var screen = new StringBuilder();
            string line;
            while ((line = _phone.StandardOutput.ReadLine()) != null && line != "---")
                screen.AppendLine(line);
            return screen.ToString();
        }

        /// <summary>Looks at the screen again, a second apart, until it shows the text (work off the main loop, such as the
        /// database, can outlast the phone's wait).</summary>
        public string Until(string text, string screen = "")
        {
            for (var i = 0; i < 10 && !screen.Contains(text); i++)
            {
                Thread.Sleep(1000);
                screen = Send("screen");
            }
            return screen;
        }

        /// <summary>Registers the person by the server's QR text and sets the PIN.</summary>
        public string Register(ServerFixture server, string firstName, string pin)
        {
            Send("tap qr_scan_black_32_32.png");
            Send("scan " + server.Qr(firstName));
            return Until("route: //main/home", EnterPin(pin));
        }

        public string EnterPin(string pin)
        {
            var screen = "";
            foreach (var digit in pin)
                screen = Send("tap " + digit);
            return screen;
        }

        public void Dispose()
        {
            if (!_phone.HasExited)
            {
                _phone.StandardInput.WriteLine("quit");
                if (!_phone.WaitForExit(10000))
                    _phone.Kill(true);
            }
        }
    }
}
