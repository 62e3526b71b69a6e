using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using IxvoNo.Server;
using IxvoNo.Server.Model;
using Newtonsoft.Json;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the program as a user starts it: the host (README's start command) in its own process, fed typed commands, against the
    /// server stand-in in-process on a free loopback port; the client's data and the server's data in one folder
    /// </summary>
    internal sealed class ProgramRun : IDisposable
    {
        public const string AdminEMail = "admin@ixvono.local";
        public const string AdminPassword = "admin";

        public readonly string Folder;
        public ServerHost Server { get; private set; }
        public string Outbox => Server.OutboxFolder;

        /// <summary>
        /// what the program has printed so far: its answers and its log
        /// </summary>
        public string Log { get { lock (log) return log.ToString(); } }

        private readonly bool ownsFolder;
        private readonly BlockingCollection<string> output = new BlockingCollection<string>();
        private readonly StringBuilder log = new StringBuilder();
        private Process host;
        private int port;

        /// <param name="folder">an earlier run's folder: the same server data and client data</param>
        /// <param name="arguments">the host's command line</param>
        public ProgramRun(string folder = null, string arguments = "")
        {
            // each run gets a fresh folder unless one is given; only a folder made here is deleted
            // on Dispose
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "ixvono-tests", Guid.NewGuid().ToString("N"));
            ownsFolder = folder == null;
            Directory.CreateDirectory(Folder);
            // port 0 lets the server take a free port; Server.Port then holds it for the client's
            // config
            Server = ServerHost.Start(0, Path.Combine(Folder, "server", "data.json"));
            Start(arguments);
        }

        /// <summary>
        /// the program quits and starts again on the same data
        /// </summary>
        public void Restart(string arguments = "")
        {
            Quit();
            Start(arguments);
        }

        /// <summary>
        /// the server goes away; StartServer brings it back on the same port and data
        /// </summary>
        public void StopServer()
        {
            // the port is read before stopping, so StartServer binds the one the client's config
            // still names
            port = Server.Port;
            Server.Stop();
        }

        public void StartServer()
        {
            Server = ServerHost.Start(port, Path.Combine(Folder, "server", "data.json"));
        }

        /// <summary>
        /// carries out one typed command; its answer line (ok … or error: …), or the whole screen
        /// </summary>
        public string Do(string command)
        {
            host.StandardInput.WriteLine(command);
            if (command.Trim() == "screen")
                return ReadUntil(line => line == "--- end of screen");
            if (command.Trim() == "scene")
                return ReadUntil(line => line == "--- end of scene");
            string answer = ReadUntil(line => line.StartsWith("ok ") || line.StartsWith("error:"));
            // searching back from Length - 2 skips the line's own trailing newline, so only the
            // last line is kept: "log\nok done\n" gives "ok done"; with a single line the search
            // returns -1 and the whole text is kept
            return answer.Substring(answer.LastIndexOf('\n', answer.Length - 2) + 1).Trim();
        }

        /// <summary>
        /// a command that must succeed
        /// </summary>
        public void Ok(string command)
        {
            string answer = Do(command);
            Assert.True(answer.StartsWith("ok"), command + " → " + answer + "\n--- log:\n" + Tail());
        }

        /// <summary>
        /// looks at the screen until it shows what is awaited; that screen
        /// </summary>
        public string WaitForScreen(Func<string, bool> condition, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                string screen = Do("screen");
                if (condition(screen)) return screen;
                // the condition is checked before the timeout, so a screen that matches is always
                // returned; the program waits 0.3 seconds between looks
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out; last screen:\n" + screen + "\n--- log:\n" + Tail());
                Do("wait 0.3");
            }
        }

        public string WaitForScreen(string text, double seconds = 30) => WaitForScreen(screen => screen.Contains(text), seconds);

        /// <summary>
        /// reads the server's data file until it shows what is awaited; that data
        /// </summary>
        public ServerData WaitForData(Func<ServerData, bool> condition, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                // the whole data file is read again on every look
                var data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(Server.DataFile));
                if (condition(data)) return data;
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for the server's data\n--- log:\n" + Tail());
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// from the start to the document, logged in with the login form as the given user (past the tutorial on a first login)
        /// </summary>
        public void LogIn(string eMail = AdminEMail, string password = AdminPassword)
        {
            // the start shows either the login form or the link to it; the link is clicked only
            // when the form is not there
            if (!WaitForScreen(screen => screen.Contains("LoginFull") || screen.Contains("LinkButton(Clone)/button [button, interactable]")).Contains("LoginFull"))
                Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/LinkButton(Clone)/button");
            // typing waits until the form is visible and the password field is empty and
            // interactable
            WaitForScreen(screen => !screen.Contains("LoginFull(Clone) [hidden]")
                                    && screen.Contains("TitledInput(Clone)#2/input input=\"\" placeholder=\"\" [input, interactable]"));
            Ok("type LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input " + eMail);
            Ok("type LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)#2/input " + password);
            // Accept becomes clickable only once both fields are filled
            WaitForScreen(screen => !screen.Contains("LoginFull(Clone)/Accept(Clone)/button [button, not interactable]"));
            Ok("click LoginFull(Clone)/Accept(Clone)/button");
            // a first login shows the tutorial before the document
            if (WaitForScreen(screen => screen.Contains("Tutorial(Clone)/Accept(Clone)/button [button, interactable]")
                                        || screen.Contains("Document(Clone)/PDF(Clone)/button [button, interactable]")).Contains("Tutorial(Clone)/Accept"))
                Ok("click Tutorial(Clone)/Accept(Clone)/button");
            WaitForScreen("Document(Clone)/PDF(Clone)/button [button, interactable]");
        }

        public void Dispose()
        {
            Quit();
            Server?.Stop();
            Server = null;
            if (ownsFolder)
            {
                try
                {
                    Directory.Delete(Folder, true);
                }
                catch (IOException)
                {
                    // a file still in use: the temporary folder is left behind
                }
            }
        }

        private void Start(string arguments)
        {
            // the client's ServerConfig points at this run's server
            string resources = Path.Combine(Folder, "resources");
            Directory.CreateDirectory(Path.Combine(resources, "IxvoNo", "Configuration"));
            File.WriteAllText(Path.Combine(resources, "IxvoNo", "Configuration", "ServerConfig.json"),
                "{ \"socketServers\": [ { \"extName\": \"127.0.0.1\", \"extPort\": " + Server.Port + " } ], \"webSocketServers\": [] }");

            // the host's build is found by swapping tests/bin for host/bin in this test's own
            // output path, so both must be built with the same configuration and framework
            string hostDll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("host", "bin")), "IxvoNo.Host.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + hostDll + "\" " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // client data and resources both live under Folder, so a run on the same folder reuses
            // them
            start.Environment["IXVONO_DATA"] = Path.Combine(Folder, "client");
            start.Environment["IXVONO_RESOURCES"] = resources;
            host = Process.Start(start);
            // standard output carries the answers and is queued for ReadUntil; standard error goes
            // only to the log
            host.OutputDataReceived += (_, e) => { if (e.Data != null) output.Add(e.Data); };
            host.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
        }

        private void Quit()
        {
            if (host == null) return;
            try
            {
                host.StandardInput.WriteLine("quit");
                // the program has 10 seconds to quit before it is killed with its child processes
                if (!host.WaitForExit(10000)) host.Kill(true);
            }
            catch (Exception)
            {
                // already gone
            }
            host.Dispose();
            host = null;
            // lines left over are dropped, so a restarted program's answers are not mixed with the
            // old ones
            while (output.TryTake(out _)) { }
        }

        private string ReadUntil(Func<string, bool> last, double seconds = 60)
        {
            var text = new StringBuilder();
            var clock = Stopwatch.StartNew();
            while (true)
            {
                double left = seconds - clock.Elapsed.TotalSeconds;
                // queued lines are still read after a timeout or exit; the assertion fails only
                // when none remain
                Assert.True(left > 0 && !host.HasExited || output.Count > 0, "the program did not answer; it printed:\n" + text + "\n--- log:\n" + Tail());
                // each take waits between 0.1 and 1 second, so the timeout and the exit are
                // checked again often
                if (!output.TryTake(out string line, TimeSpan.FromSeconds(Math.Max(0.1, Math.Min(left, 1))))) continue;
                lock (log) log.AppendLine(line);
                text.AppendLine(line);
                if (last(line)) return text.ToString();
            }
        }

        private string Tail()
        {
            lock (log)
            {
                string all = log.ToString();
                // only the last 4000 characters of the log go into failure messages
                return all.Length > 4000 ? all.Substring(all.Length - 4000) : all;
            }
        }
    }
}
