using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the settings file beside the library and open dialogs on their own thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaFen.Tests
{
    public static class Settings
    {
        /// <summary>
        /// Replaces BridaFen.dll.config beside the library with these appSettings only.
        /// </summary>
        public static void Write(params (string key, string value)[] settings)
        {
            File.WriteAllText(typeof(BridaFenClass).Assembly.Location + ".config", "<configuration><appSettings>"
                + string.Concat(settings.Select(setting => "<add key=\"" + setting.key + "\" value=\"" + setting.value + "\" />"))
                + "</appSettings></configuration>");
        }

        /// <summary>
        /// An address on this machine that nothing listens on.
        /// </summary>
        public static string UnusedUrl()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://localhost:" + port;
        }
    }

    /// <summary>
    /// Runs the identity server stand-in on a copy of its users file and keeps the lines it prints.
    /// </summary>
    public class IdentityServerFixture : IDisposable
    {
        private readonly Process server = new Process();
        private readonly List<string> requests = new List<string>();
        public readonly string Url = Settings.UnusedUrl();
        public readonly string UsersFile = Path.GetTempFileName();

        public IdentityServerFixture()
        {
            File.Copy("users.txt", UsersFile, true);
            server.StartInfo = new ProcessStartInfo("mono", "IdentityServer.exe " + Url + "/ " + UsersFile) { UseShellExecute = false, RedirectStandardOutput = true };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            server.OutputDataReceived += (sender, e) =>
            {
                lock (requests)
                {
                    requests.Add(e.Data ?? "");
                }
                listening.Set();
            };
            server.Start();
            server.BeginOutputReadLine();
            Assert.True(listening.Wait(30000), "the identity server stand-in did not start");
        }

        /// <summary>
        /// The lines printed for requests to the path since the last ForgetRequests.
        /// </summary>
        public string[] RequestsTo(string path)
        {
            lock (requests)
            {
                return requests.Where(line => line.StartsWith(path + " ")).ToArray();
            }
        }

        public void ForgetRequests()
        {
            lock (requests)
            {
                requests.Clear();
            }
        }

        public void Dispose()
        {
            server.Kill();
            File.Delete(UsersFile);
        }
    }

    public static class Dialogs
    {
        /// <summary>
        /// Makes the call on this thread, as the loading component does, while a timer plays the
        /// steps, one a tick, on the dialog on top. A dialog left open after the steps or a failed
        /// step is closed, so the test fails instead of hanging.
        /// </summary>
        public static int Drive(Func<int> call, params Action<Form>[] steps)
        {
            Queue<Action<Form>> pending = new Queue<Action<Form>>(steps);
            ExceptionDispatchInfo failure = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible);
                    try
                    {
                        if (top != null && pending.Count > 0)
                        {
                            pending.Dequeue()(top);
                        }
                        else
                        {
                            top?.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ExceptionDispatchInfo.Capture(ex);
                        top.Close();
                    }
                };
                timer.Start();
                int result = call();
                failure?.Throw();
                return result;
            }
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string name)
        {
            ((Button)Find(form, name)).PerformClick();
        }
    }
}
