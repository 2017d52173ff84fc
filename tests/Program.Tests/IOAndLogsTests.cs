using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using RALNOFEN.IO.Compression;
using Xunit;

namespace Program.Tests
{
    // Tests that set PROGRAM_DATA or PROGRAM_SERVER share this collection so they don't run at the same time.
    [Collection("ProgramEnvironment")]
    public class IOAndLogsTests
    {
        [Fact]
        public void ServerSettingRewritesSchemeAndHostOnly()
        {
            const string url = "https://stimuli.example/PART/Modules/ACT.zip?v=2";
            string previous = Environment.GetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable);
            try
            {
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, null);
                Assert.Equal(url, RALNOFEN.Web.Web.Resolve(url));

                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, "http://localhost:8080/");
                Assert.Equal("http://localhost:8080/PART/Modules/ACT.zip?v=2", RALNOFEN.Web.Web.Resolve(url));
            }
            finally
            {
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previous);
            }
        }

        [Fact]
        public void ZipExtractsEveryEntryIntoItsFolder()
        {
            byte[] archive;
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    AddEntry(zip, "A.001.png", "first");
                    AddEntry(zip, "MRTutorial/T.png", "second");
                }
                archive = stream.ToArray();
            }
            string folder = Path.Combine(Path.GetTempPath(), "io-zip-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(Zip.DecompressMemory(archive, folder));

                Assert.Equal("first", File.ReadAllText(Path.Combine(folder, "A.001.png")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "MRTutorial", "T.png")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void AddEntry(ZipArchive zip, string name, string content)
        {
            using (Stream entry = zip.CreateEntry(name).Open())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                entry.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
