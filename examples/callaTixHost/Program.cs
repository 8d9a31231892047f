// Example host of callaTix (the tray program's part, and no more): hands in the Delegates that callaTix's code
// calls and starts the self-host with callaTix's Bootstrapper on localhost.
// Usage: callaTixHost PORT REST_HOST STORAGE_FOLDER ACCESS_TOKEN
using System;
using System.Collections.Concurrent;
using System.IO;
using Nancy.Hosting.Self;
using Serilog.Core;

namespace callaTix.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Delegates.GetStoredAccessToken = () => args[3];
            Delegates.GetCurrentHost = () => args[1];
            Delegates.GetFileStorageLocation = () => args[2];
            Delegates.MileVioVersionInfo = () => typeof(Program).Assembly.GetName().Version.ToString();
            Delegates.LoggingLevel = new LoggingLevelSwitch();
            Delegates.ShowLoginForm = tryObtainToken => null;
            Delegates.ShowErrorMessage = Console.Error.WriteLine;
            Delegates.ShowSingleErrorMessage = Console.Error.WriteLine;
            // Mono on Linux has no creation time: the write time when the host first saw the file stands in.
            var created = new ConcurrentDictionary<string, DateTime>();
            Delegates.GetCreatedTime = path => created.GetOrAdd(path, File.GetLastWriteTimeUtc);
            Delegates.IsOpen = IsOpen;

            using (var host = new NancyHost(new Bootstrapper(), new Uri($"http://localhost:{args[0]}/")))
            {
                host.Start();
                Console.WriteLine($"Serving http://localhost:{args[0]}/");
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }

        /// <summary>A file that can't be opened for exclusive use is taken as open in its application.</summary>
        public static bool IsOpen(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
