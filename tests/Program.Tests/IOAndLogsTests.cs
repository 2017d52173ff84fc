/*
 * Checks that Web.Resolve returns a URL unchanged while the server variable is unset, and
 * otherwise swaps in the server's scheme, host and port while keeping the path and query.
 */
using System;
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
                // Puts back the earlier value even when an assert fails, so later tests in the
                // collection see the environment they expect.
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previous);
            }
        }
    }
}
