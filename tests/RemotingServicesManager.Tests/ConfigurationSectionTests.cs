namespace BrariVan.Tool.RemotingServicesManager.Tests
{
    #region Directives

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Xml;

    using BrariVan.Framework.ErrorHandling;
    using Xunit;
    #endregion

    public class ConfigurationSectionTests
    {
        #region Tests

        [Fact]
        public void ShippedSectionGivesTheNamesAndTheServices()
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(ProgramCopy.BuiltProgramFolder, "RemotingServicesManager.exe.config"));
            // As the configuration system does: the handler registered in configSections reads the section.
            string handlerType = config.SelectSingleNode("configuration/configSections/section[@name='remotingServicesManager']/@type").Value;
            // The second argument of Type.GetType makes an unknown handler type throw instead of
            // returning null; true for CreateInstance also accepts a non-public constructor.
            IConfigurationSectionHandler handler = (IConfigurationSectionHandler)Activator.CreateInstance(Type.GetType(handlerType, true), true);
            XmlNode sectionNode = config.SelectSingleNode("configuration/remotingServicesManager");
            // A comment before the service list is no service list.
            sectionNode.PrependChild(config.CreateComment(" The hosted components "));
            RemotingServicesManagerConfiguration section = (RemotingServicesManagerConfiguration)handler.Create(null, null, sectionNode);

            Assert.Equal("BrariVanConfiguration", section.ServiceName);
            Assert.Equal("BrariVan! Configuration Service", section.DisplayName);
            string serverClass = config.SelectSingleNode("configuration/appSettings/add[@key='RemotingServiceClass']/@value").Value;
            // The expected class is read from the shipped appSettings, so the test follows the
            // config rather than a fixed name.
            Assert.Equal(new Dictionary<string, string> { { "Configuration", serverClass } }, section.RemotingServices);
        }

        [Fact]
        public void SectionOfAnotherNameGivesNoNamesAndNoServices()
        {
            // The attributes and entries are those of a valid section, but under another element
            // name nothing is read.
            RemotingServicesManagerConfiguration section = new RemotingServicesManagerConfiguration(Section("<other serviceName='a' displayName='b'><s><A serverClass='x'/></s></other>"));
            Assert.Equal(string.Empty, section.ServiceName);
            Assert.Equal(string.Empty, section.DisplayName);
            Assert.Empty(section.RemotingServices);
        }

        [Fact]
        public void InvalidSectionsFailWithTheirErrorCodes()
        {
            // A serviceName of only whitespace counts as empty.
            Assert.Same(RemotingServicesManagerErrorCode.ServiceNameEmpty, Fail("<remotingServicesManager serviceName=' ' displayName='b'><s/></remotingServicesManager>"));
            // A missing displayName gives the general configuration error, not a dedicated code.
            Assert.Same(ErrorCode.ConfigurationError, Fail("<remotingServicesManager serviceName='a'><s/></remotingServicesManager>"));
            // Two entries with the same name A must fail rather than one replacing the other.
            Assert.Same(ErrorCode.ConfigurationError, Fail("<remotingServicesManager serviceName='a' displayName='b'><s><A serverClass='x'/><A serverClass='y'/></s></remotingServicesManager>"));
        }

        #endregion

        #region Methods

        private static XmlNode Section(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            // The root element is passed, as the configuration system passes the section element.
            return document.DocumentElement;
        }

        private static ErrorCode Fail(string xml)
        {
            // Assert.Throws requires this exact exception type; a derived type or no exception
            // fails the test.
            return Assert.Throws<RemotingServicesManagerException>(() => new RemotingServicesManagerConfiguration(Section(xml))).ErrorCode;
        }

        #endregion
    }
}
