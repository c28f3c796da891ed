/*
 * Checks that SELVEDEX_SERVER_URL moves the four named environments and the elevation lookup onto
 * one local base, and that clearing it brings back the built-in hosts ending in .invalid. Because
 * the same Constants members are read again after the variable changes, the test expects them to
 * follow the variable at each read rather than keep the first value.
 */
using System;
using LanraVel.Common;
using Xunit;

namespace Selvedex.Tests.LanraVelCommon
{
    /// <summary>
    /// Changes the process-wide SELVEDEX_SERVER_URL, so it runs apart from the other tests.
    /// </summary>
    [CollectionDefinition(nameof(ConstantsTests), DisableParallelization = true)]
    [Collection(nameof(ConstantsTests))]
    public class ConstantsTests
    {
        [Fact]
        public void Server_url_setting_points_every_environment_and_the_elevation_lookup_at_that_server()
        {
            // The variable is process-wide, so its value before the test is kept and put back in
            // finally, even when an assertion fails.
            var previous = Environment.GetEnvironmentVariable("SELVEDEX_SERVER_URL");
            try
            {
                Environment.SetEnvironmentVariable("SELVEDEX_SERVER_URL", "http://127.0.0.1:5080/");
                foreach (var name in new[] { "Prod", "Training", "Testing", "Staging" })
                {
                    var env = Constants.Environments[name];
                    Assert.Equal(name, env.EnvironmentName);
                    Assert.Equal("http://127.0.0.1:5080/LanraVel.Server.WebApi.Mobile", env.MobileUrl);
                    Assert.Equal("http://127.0.0.1:5080/LanraVel.Server.Messaging", env.MessagingUrl);
                }
                // The default environment is expected to be Prod.
                Assert.Equal("Prod", Constants.Environment.EnvironmentName);
                Assert.StartsWith("http://127.0.0.1:5080/", Constants.Google.ElevationApiUrl);
                Assert.Contains("{LATITUDE_WGS_84}", Constants.Google.ElevationApiUrl);

                // Setting null removes the variable, so the same reads must now fall back to the
                // built-in hosts.
                Environment.SetEnvironmentVariable("SELVEDEX_SERVER_URL", null);
                Assert.Equal("https://prod.selvedex.invalid/LanraVel.Server.WebApi.Mobile", Constants.Environment.MobileUrl);
                Assert.EndsWith(".invalid", new Uri(Constants.Environments["Testing"].MessagingUrl).Host);
                // Splitting on '?' drops any query string, so only the base part is parsed as a
                // Uri for its host.
                Assert.EndsWith(".invalid", new Uri(Constants.Google.ElevationApiUrl.Split('?')[0]).Host);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELVEDEX_SERVER_URL", previous);
            }
        }
    }
}
