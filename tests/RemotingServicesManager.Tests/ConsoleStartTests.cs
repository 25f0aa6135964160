/*
 * Runs copies of the built program as separate processes and checks them from outside: what they
 * write to standard error, their exit codes, and the settings their hosted ConfigurationService
 * returns over TCP remoting. Each test builds its copies through ProgramCopy with changed
 * appSettings and starts them with a command-line argument. Because the processes start
 * asynchronously, the tests wait on log text or on remote answers through ProgramCopy.WaitFor. The
 * client channel from the static constructor must be registered before GetSetting creates any
 * proxy.
 */
namespace BrariVan.Tool.RemotingServicesManager.Tests
{
    #region Directives

    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;

    using BrariVan.Core.Configuration;
    using Xunit;
    #endregion

    /// <summary>
    /// Starts copies of the built program with mono, as a user does.
    /// </summary>
    public class ConsoleStartTests
    {
        #region Constructors

        static ConsoleStartTests()
        {
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
        }

        #endregion

        #region Tests

        [Fact]
        public void NoManagerHostsTheComponentOnceTheDatabaseAnswers()
        {
            // Nothing listens on databasePort at first, so the first copy finds the database down
            // and logs a retry, which the test waits for.
            int configurationPort = ProgramCopy.FreePort();
            int otherPort = ProgramCopy.FreePort();
            int databasePort = ProgramCopy.FreePort();
            string configurationUrl = string.Format("tcp://localhost:{0}/Configuration", configurationPort);
            string database = "localhost:" + databasePort;
            // Both copies point ConfigurationServiceUrl at the first copy's service. Only the
            // second copy changes RemotingServiceName, and it gets a port of its own.
            using (ProgramCopy configuration = new ProgramCopy("RemotingServicePort", configurationPort.ToString(), "ConfigurationServiceUrl", configurationUrl, "DatabaseServer", database))
            using (ProgramCopy other = new ProgramCopy("RemotingServiceName", "BrariVanOther", "RemotingServicePort", otherPort.ToString(), "ConfigurationServiceUrl", configurationUrl, "DatabaseServer", database))
            {
                configuration.Start("-nomanager");
                ProgramCopy.WaitFor(() => configuration.Log.Contains("Attempting again"), "a retry while the database is down");

                // Opening a listener makes the database port answer: a TCP connection completes
                // from the listen backlog even though nothing is ever accepted.
                TcpListener databaseListener = new TcpListener(IPAddress.Loopback, databasePort);
                databaseListener.Start();
                try
                {
                    // GetSetting retries until the first copy hosts its service, so by then the
                    // connectivity line is expected in the log.
                    Assert.Equal("BrariVanConfiguration", GetSetting(configurationUrl, "RemotingServiceName"));
                    Assert.Contains("Verified connectivity to: " + database, configuration.Log);

                    // Started only once the first copy answers, because the second copy's
                    // ConfigurationServiceUrl points at it.
                    other.Start("-nomanager");
                    Assert.Equal("BrariVanOther", GetSetting(string.Format("tcp://localhost:{0}/Configuration", otherPort), "RemotingServiceName"));
                }
                finally
                {
                    // Stopped in finally so the port is released even when an assertion fails; the
                    // copies are then killed by their Dispose.
                    databaseListener.Stop();
                }
            }
        }

        [Fact]
        public void AnotherArgumentIsLoggedAndTheProcessExits()
        {
            using (ProgramCopy program = new ProgramCopy())
            {
                Process process = program.Start("-other");
                // The timed wait bounds the test at 30 seconds. The untimed WaitForExit then also
                // waits until the redirected standard error has been read to its end, so Log holds
                // every line.
                Assert.True(process.WaitForExit(30000));
                process.WaitForExit();
                Assert.Contains("Command line argument '-other' is not supported", program.Log);
            }
        }

        /// <summary>
        /// In the first case, a RemotingServiceName other than the copied one, together with an
        /// unanswered service URL, is expected to be logged as not contacting the Configuration
        /// Service. In the second case, RemotingServiceClass names a type that cannot be loaded.
        /// </summary>
        [Theory]
        [InlineData("could not contact the Configuration Service", "RemotingServiceName", "BrariVanOther")]
        [InlineData("Could not load type: BrariVan.NoSuchServer", "RemotingServiceClass", "BrariVan.NoSuchServer, BrariVan.Stubs")]
        public void StartUpErrorEndsTheProcessWithFailure(string expectedLog, string key, string value)
        {
            // A free port with no listener, so any call to this URL fails.
            string unansweredUrl = string.Format("tcp://localhost:{0}/Configuration", ProgramCopy.FreePort());
            using (ProgramCopy program = new ProgramCopy(key, value, "ConfigurationServiceUrl", unansweredUrl))
            {
                Process process = program.Start("-nomanager");
                Assert.True(process.WaitForExit(30000));
                process.WaitForExit();
                // 255 is the exit code the test expects for both start-up errors.
                Assert.Equal(255, process.ExitCode);
                Assert.Contains(expectedLog, program.Log);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the hosted ConfigurationService for a setting, waiting until it is hosted.
        /// </summary>
        private static string GetSetting(string url, string key)
        {
            string value = null;
            // Activator.GetObject only builds a proxy, and the GetSetting call throws until the
            // copy listens, so both steps are retried every 200 ms for up to 30 seconds.
            ProgramCopy.WaitFor(() =>
            {
                try
                {
                    value = ((ConfigurationService)Activator.GetObject(typeof(ConfigurationService), url)).GetSetting(key);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }, "a setting from " + url);
            return value;
        }

        #endregion
    }
}
