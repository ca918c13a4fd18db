using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// Starts stubs/ControllerStandIn (built beside this project) for the whole test run and ends it.
    /// </summary>
    [TestClass]
    public static class StandIn
    {
        private static Process _process;
        private static readonly object Lines = new object();
        /// <summary>
        /// The output handler runs on another thread, so both counters are changed and read only
        /// under Lines.
        /// </summary>
        private static int _socketsOpened, _socketsClosed;

        [AssemblyInitialize]
        public static void Start(TestContext context)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // The walk goes up to the folder that holds the solution file. If no such folder
            // exists, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "SI.ControllerNetworkLayer.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "ControllerStandIn", "bin"), "ControllerStandIn.dll", SearchOption.AllDirectories).First();
            // The path is quoted so that a folder name with spaces stays a single argument.
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            var ready = new ManualResetEventSlim();
            // The handler is attached before BeginOutputReadLine, so the "ready" line cannot be
            // read before anyone is listening.
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (Lines)
                {
                    if (e.Data == "ready") ready.Set();
                    if (e.Data == "ws open") _socketsOpened++;
                    if (e.Data == "ws closed") _socketsClosed++;
                }
            };
            _process.BeginOutputReadLine();
            Assert.IsTrue(ready.Wait(TimeSpan.FromSeconds(60)), "the stand-in did not start");
        }

        [AssemblyCleanup]
        public static void Stop()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        /// <summary>The state of the stand-in's controller at ip:port, or of the one X-Center names by deviceKey.</summary>
        public static JObject State(string ip, int port = 8001, string deviceKey = null)
        {
            using (var client = new WebClient())
            {
                if (deviceKey != null) client.Headers["device-key"] = deviceKey;
                return (JObject)JObject.Parse(client.DownloadString($"http://{ip}:{port}/standin/state"))["data"];
            }
        }

        /// <summary>Asserts that each command answers false and leaves the controller's state as it was.</summary>
        public static void Refused(string ip, params Func<bool>[] commands)
        {
            var before = State(ip);
            // Every command runs before the second snapshot, so a change is caught but not tied to
            // one particular command.
            foreach (var command in commands) Assert.IsFalse(command());
            Assert.IsTrue(JToken.DeepEquals(before, State(ip)), "a refused command changed the controller");
        }

        /// <summary>WebSocket clients that X-Center has seen come and go.</summary>
        public static int SocketsOpened { get { lock (Lines) return _socketsOpened; } }

        public static int SocketsClosed { get { lock (Lines) return _socketsClosed; } }

        /// <summary>Writes a line to the stand-in's input: X-Center sends it to its WebSocket clients.</summary>
        public static void Send(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        /// <summary>Waits until a condition holds, up to a time limit.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // The condition is always checked at least once. After that it is polled every 50 ms,
            // about 400 times for the default 20 seconds, and it uses the wall clock.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
