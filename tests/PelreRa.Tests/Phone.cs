using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace PelreRa.Tests
{
    /// <summary>
    /// A fresh phone folder made the process's HOME, with the Documents folder the app expects.
    /// </summary>
    public sealed class PhoneFolder : IDisposable
    {
        public PhoneFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelrera-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Documents);
            Environment.SetEnvironmentVariable("HOME", Path);
        }

        public string Path { get; }

        public string Documents => System.IO.Path.Combine(Path, "Documents");

        public Dictionary<string, string> Settings =>
            JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(System.IO.Path.Combine(Path, "settings.json")));

        /// <summary>
        /// Waits until the app has stored the value under the key.
        /// </summary>
        public void WaitForSetting(string key, string value, int seconds = 10)
        {
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
            while (!(Settings.TryGetValue(key, out string stored) && stored == value))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"{key} never became {value}: {JsonConvert.SerializeObject(Settings)}");
                Thread.Sleep(100);
            }
        }

        public void WriteSettings(Dictionary<string, string> settings, params string[] versionsLaunched)
        {
            File.WriteAllText(System.IO.Path.Combine(Path, "settings.json"), JsonConvert.SerializeObject(settings));
            File.WriteAllText(System.IO.Path.Combine(Path, "versions.json"), JsonConvert.SerializeObject(versionsLaunched));
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The phone stand-in (stubs/Host) run as its own process on a phone folder, driven by typed
    /// lines as a user drives it. Each line is answered by the screen and a line holding "&gt;".
    /// </summary>
    public sealed class Phone : IDisposable
    {
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        int _answers, _linesSent, _read;
        bool _ended;

        public Phone(PhoneFolder folder, params (string Name, string Value)[] environment)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" \"{folder.Path}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["LANG"] = "en_US.UTF-8";
            // No test reaches the servers named in the code: unless a test starts one, they are
            // a closed port here.
            start.Environment["PELRERA_SERVER"] = TestServer.Closed;
            foreach (var (name, value) in environment)
                start.Environment[name] = value;
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => Received(e.Data);
            _process.ErrorDataReceived += (sender, e) => Received(e.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            Screen = WaitForAnswer();
        }

        /// <summary>
        /// What the phone showed in answer to the last line.
        /// </summary>
        public string Screen { get; private set; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        void Received(string line)
        {
            lock (_output)
            {
                if (line != null)
                    _output.AppendLine(line);
                else
                    _ended = true;
                if (line == ">")
                    _answers++;
                Monitor.PulseAll(_output);
            }
        }

        string WaitForAnswer()
        {
            lock (_output)
            {
                var deadline = DateTime.UtcNow + Patience;
                while (_answers <= _linesSent && !_ended)
                    if (!Monitor.Wait(_output, deadline - DateTime.UtcNow))
                        throw new TimeoutException("no answer from the phone:\n" + _output);
                string text = _output.ToString().Substring(_read);
                _read = _output.Length;
                return text;
            }
        }

        /// <summary>
        /// Types a line and returns the screen shown in answer.
        /// </summary>
        public string Do(string line)
        {
            _linesSent++;
            _process.StandardInput.WriteLine(line);
            return Screen = WaitForAnswer();
        }

        /// <summary>
        /// Touches the control whose line on the screen matches the pattern.
        /// </summary>
        public string Tap(string pattern) => Do("tap " + Number(pattern));

        public string Toggle(string pattern) => Do("toggle " + Number(pattern));

        public int Number(string pattern)
        {
            var match = Regex.Match(Screen, @"^ *(\d+) [^\n]*" + pattern, RegexOptions.Multiline);
            if (!match.Success)
                throw new InvalidOperationException("nothing like " + pattern + " on the screen:\n" + Screen);
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// The value shown on the control's line after "name=", such as a rotation; 0 when the
        /// line shows none.
        /// </summary>
        public double Value(string pattern, string name)
        {
            Number(pattern);
            var match = Regex.Match(Screen, pattern + @"[^\n]* " + name + @"=(-?[\d.]+)");
            return match.Success ? double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// Waits until the phone has printed text matching the pattern since it started.
        /// </summary>
        public void WaitFor(string pattern, int seconds = 30)
        {
            lock (_output)
            {
                var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
                while (!Regex.IsMatch(_output.ToString(), pattern))
                    if (_ended || !Monitor.Wait(_output, deadline - DateTime.UtcNow))
                        throw new TimeoutException("the phone never printed " + pattern + ":\n" + _output);
            }
        }

        /// <summary>
        /// Shows the screen again every half second until it matches the pattern.
        /// </summary>
        public string ShowUntil(string pattern, int seconds = 30)
        {
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
            while (!Regex.IsMatch(Do(""), pattern))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("the screen never showed " + pattern + ":\n" + Screen);
                Thread.Sleep(200);
            }
            return Screen;
        }

        public bool WaitForExit(int seconds)
        {
            bool exited = _process.WaitForExit(seconds * 1000);
            _process.WaitForExit();
            return exited;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    /// <summary>
    /// The server stand-in (stubs/Server), started once for the test run on a free loopback port.
    /// </summary>
    public static class TestServer
    {
        public const string Closed = "http://127.0.0.1:1";

        static readonly StringBuilder Log = new StringBuilder();
        static readonly Lazy<string> Started = new Lazy<string>(Start);

        public static string Url => Started.Value;

        /// <summary>
        /// The requests served so far, one line each: method, path and query, status.
        /// </summary>
        public static string Requests { get { lock (Log) return Log.ToString(); } }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string Start()
        {
            string url = "http://127.0.0.1:" + FreePort();
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{System.IO.Path.Combine(AppContext.BaseDirectory, "Server.dll")}\" --urls {url}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            process.OutputDataReceived += (sender, e) => { lock (Log) Log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
            using (var client = new HttpClient())
                for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
                {
                    try
                    {
                        if (client.GetAsync(url + "/faq.xml").Result.IsSuccessStatusCode)
                            return url;
                    }
                    catch (AggregateException) when (DateTime.UtcNow < deadline)
                    {
                    }
                }
        }
    }

    /// <summary>
    /// A server that answers every request with one status and counts the requests by path; with
    /// a first answer, the first request gets it with 200.
    /// </summary>
    public sealed class StatusServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<string> _paths = new List<string>();

        public StatusServer(int status, string firstAnswer = null)
        {
            Url = "http://127.0.0.1:" + TestServer.FreePort();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        string answer;
                        lock (_paths) { answer = _paths.Count == 0 ? firstAnswer : null; _paths.Add(context.Request.Url.AbsolutePath); }
                        context.Response.StatusCode = answer != null ? 200 : status;
                        context.Response.Close(Encoding.UTF8.GetBytes(answer ?? ""), false);
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public int Requests(string path) { lock (_paths) return _paths.Count(p => p == path); }

        public void Dispose() => _listener.Close();
    }
}
