/*
 * Starts a stub listings HTTP server as a child process and gives UI tests helpers that drive the
 * Xamarin.Forms main loop. The ListingsServer constructor picks a loopback port, launches the stub
 * with dotnet, polls a schedule file until it answers, and only then sets the schedule and search
 * URL environment variables. Dispose kills the whole process tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TvGuide.Tests
{
    // Shared by TvGuide.Tests and TvGuide.Android.Tests (linked): the listings server stand-in and the user's acts on the main loop.
    public sealed class ListingsServer : IDisposable
    {
        readonly Process _process;

        // Starts the stand-in on a free loopback port with the given listings folder and points the app at it.
        public ListingsServer(string listings)
        {
            // Takes the folder two levels above the test output. For example,
            // .../bin/Debug/net10.0/ gives Debug, so the stub is loaded from the same build
            // configuration as the tests.
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            string url = "http://127.0.0.1:" + FreePort();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(Repo, "stubs", "ListingsServer", "bin", configuration, "net10.0", "ListingsServer.dll"), "--urls", url, "--listings", listings })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            // Reads the redirected output and error streams asynchronously so the child is never
            // blocked on a full pipe.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Polls every 200 ms. A refused connection counts as not up, and after 60 seconds it
            // throws TimeoutException.
            using (var client = new HttpClient())
                for (var clock = Stopwatch.StartNew(); !Up(client, url + "/tv/schedule/tv1/20260101utc.txt"); Thread.Sleep(200))
                    if (clock.Elapsed > TimeSpan.FromSeconds(60))
                        throw new TimeoutException("listings server did not start");

            Environment.SetEnvironmentVariable("TVGUIDE_SCHEDULE_URL", url + "/tv/schedule/");
            Environment.SetEnvironmentVariable("TVGUIDE_SEARCH_URL", url + "/api/Search");
        }

        public static string Repo { get; } = FindRepo();
        public static string ShippedListings => Path.Combine(Repo, "stubs", "ListingsServer", "listings");

        static string FindRepo()
        {
            string repo = AppContext.BaseDirectory;
            // Walks up one directory at a time from the output folder until a folder containing
            // TvGuide.slnx is found.
            while (!File.Exists(Path.Combine(repo, "TvGuide.slnx")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            return repo;
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose a free ephemeral port. Stopping the listener releases it
            // so the server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Up(HttpClient client, string url)
        {
            try
            {
                return client.GetAsync(url).Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Passing true kills child processes as well. WaitForExit blocks until the process is
            // gone.
            _process.Kill(true);
            _process.WaitForExit();
        }
    }

    public abstract class UiTest
    {
        public static void Idle() => MainLoop.Current.RunUntilIdle();

        public static void Do(Action action)
        {
            MainLoop.Current.BeginInvokeOnMainThread(action);
            Idle();
        }

        /// <summary>
        /// Pre-order depth-first walk: each child comes before its own descendants, and the root
        /// itself is excluded.
        /// </summary>
        protected static IEnumerable<Element> Tree(Element element) => ElementTree.GetChildren(element).SelectMany(x => Tree(x).Prepend(x));

        /// <summary>
        /// First throws InvalidOperationException if no element of type T has that StyleId.
        /// </summary>
        protected static T Named<T>(Element root, string name) where T : Element => Tree(root).OfType<T>().First(x => x.StyleId == name);

        /// <summary>
        /// Goes through Do, so the click handler and any work it queues finish before the test
        /// continues.
        /// </summary>
        protected static void Click(Element root, string name) => Do(() => Named<Button>(root, name).SendClicked());
    }
}
