using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using ZentaNorService;

namespace ZentaNor.Tests
{
    /// <summary>
    /// The stand-in service on https://localhost:44388/ (its certificate is made by .ci/run), started
    /// once for all tests on a fresh data folder: the sample data and one document a test.
    /// </summary>
    public static class StandIn
    {
        public const string Host = "localhost:44388";
        public const string AccessToken = "example-access-token";
        public const string DlpDownloadRule = "06b5b170-603d-41d1-8f44-f785731ed0b7";

        private static readonly Lazy<string> dataFolder = new Lazy<string>(Start);

        public static string DataFolder => dataFolder.Value;

        /// <summary>The service's data as it last saved it.</summary>
        public static Data Read() => JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(DataFolder, "data.json")));

        public static byte[] Content(string envId, int version) =>
            File.ReadAllBytes(Directory.GetFiles(Path.Combine(DataFolder, "content"), envId.Replace(':', '_') + "_1_" + version + "_").Single());

        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zentanor-tests", Guid.NewGuid().ToString("N"))).FullName;

        private static string Start()
        {
            // The service shares the thread pool with the library's blocking calls, and the tests
            // leave their answers to the collector.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            ServicePointManager.DefaultConnectionLimit = 100;
            var folder = NewFolder();
            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.json")));
            // Documents ZN:!.3001 to ZN:!.3020, each with version 1; the DLP rule forbids 3020's download.
            foreach (var n in Enumerable.Range(3001, 20))
            {
                var modified = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                data.Documents.Add(new Document
                {
                    EnvId = "ZN:!." + n, DocNum = 1, DocId = "4823-" + n, Name = "Doc " + n, Ext = "txt", Official = 1, Echo = true,
                    CheckedOut = true, Repository = "repo-1", Cabinet = "cab-1", Modified = modified,
                    Versions = { new ZentaNorService.Version { Number = 1, Label = "1", Ext = "txt", Modified = modified } }
                });
            }

            data.DlpRules.Add(new DlpRule { Rule = DlpDownloadRule, Target = "4823-3020" });
            File.WriteAllText(Path.Combine(folder, "data.json"), JsonConvert.SerializeObject(data));
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            foreach (var document in data.Documents)
            {
                File.WriteAllText(Path.Combine(folder, "content", document.EnvId.Replace(':', '_') + "_1_1_"), "server v1 of " + document.EnvId);
            }

            new Service(44388, folder).Start();
            return folder;
        }
    }
}
