/*
 * Checks the names that ProjectInstaller gives its ServiceInstaller, and checks that a missing
 * setting makes its constructor fail with the ServiceInstallerError code. The failing case runs
 * the constructor inside a separate application domain rooted at a ProgramCopy folder whose
 * .config lacks RemotingServiceDescription. The result is read back through the domain's data.
 */
namespace BrariVan.Tool.RemotingServicesManager.Tests
{
    #region Directives

    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    using Xunit;
    #endregion

    public class ProjectInstallerTests
    {
        #region Tests

        [Fact]
        public void ServiceInstallerTakesTheNamesOfTheConfigFile()
        {
            // Single fails the test unless the installers hold exactly one ServiceInstaller.
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("BrariVanConfiguration", installer.ServiceName);
            Assert.Equal("BrariVan! Configuration Service", installer.DisplayName);
            Assert.Equal("Exposes the BrariVan! Configuration component remotely", installer.Description);
        }

        [Fact]
        public void ConfigFileWithoutAKeyFailsWithServiceInstallerError()
        {
            using (ProgramCopy program = new ProgramCopy("RemotingServiceDescription", null))
            {
                // The installer reads the .config beside its own assembly: create it from the copy,
                // in a domain of its own.
                string testAssembly = typeof(ProjectInstallerTests).Assembly.Location;
                File.Copy(testAssembly, Path.Combine(program.Folder, Path.GetFileName(testAssembly)));
                // ApplicationBase makes the new domain load its assemblies from the copy's folder,
                // which is why the test assembly was copied there first.
                AppDomain domain = AppDomain.CreateDomain("Installer", null, new AppDomainSetup { ApplicationBase = program.Folder });
                // CreateInstaller is static, so the delegate crosses into the domain without a
                // target object. When no exception is thrown, the data stays null and the
                // assertion fails.
                domain.DoCallBack(CreateInstaller);
                Assert.Equal(RemotingServicesManagerErrorCode.ServiceInstallerError.Code, domain.GetData(ErrorCodeKey));
            }
        }

        #endregion

        #region Methods

        private static void CreateInstaller()
        {
            try
            {
                new ProjectInstaller();
            }
            catch (RemotingServicesManagerException exception)
            {
                // Only the code string is handed back, rather than the exception, so just a plain
                // string value has to cross the domain boundary.
                AppDomain.CurrentDomain.SetData(ErrorCodeKey, exception.ErrorCode.Code);
            }
        }

        #endregion

        #region Private Fields

        private const string ErrorCodeKey = "ErrorCode";
        #endregion
    }
}
