/*
 * Starts Sentry error reporting with a BeforeSend hook that puts the tail of the newest local log
 * into an event's message. AttachLogs asks GetLastLogs for the file, reads it with sharing so the
 * logger may keep writing, and returns the event whether or not reading succeeds.
 */
namespace callaTix.Helpers
{
    using Sentry;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class SentryHelper
    {
        public static IDisposable InitSentry(string sentryId)
        {
            SentryOptions options = new SentryOptions()
            {
                Dsn = new Dsn(sentryId),
                BeforeSend = AttachLogs,
            };

            return SentrySdk.Init(options);
        }

        private static SentryEvent AttachLogs(SentryEvent sEvent)
        {
            try
            {
                string lastFile = GetLastLogs();

                if (lastFile != null)
                {
                    sEvent.Message = "";
                    using (var fileStream = new FileStream(lastFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        List<string> lines = streamReader.ReadToEnd().Split('\n').Reverse().Take(200).ToList();
                        foreach (string line in lines)
                        {
                            sEvent.Message = sEvent.Message + line + "\n";
                        }
                    }
                }
            }
            catch (Exception)
            {
                sEvent.Message = "";
            }
            return sEvent;
        }

        private static string GetLastLogs()
        {
            string logPath = string.Empty;
            try
            {
                logPath = Delegates.GetFileStorageLocation();
            }
            catch (Exception)
            {
                logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ND Office Echo");
            }

            var directory = new DirectoryInfo(logPath);
            // This picks the file written most recently. With no match it returns null and the
            // event message stays unchanged; a missing folder throws, and AttachLogs then blanks
            // the message.
            return directory.GetFiles("mileVioLog*.log")
                .OrderBy(file => file.LastWriteTimeUtc)
                .LastOrDefault()
                ?.FullName;
        }
    }
}
