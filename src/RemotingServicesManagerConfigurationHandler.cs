/*
 * Lets the .NET configuration system build a RemotingServicesManagerConfiguration from the raw XML
 * of a registered section; parent and context are ignored, so each call parses the section afresh.
 */
namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives


    using System.Configuration;
    using System.Xml;
    #endregion

    /// <summary>
    /// Reads XML configuration for RemotingServicesManager.
    /// </summary>
    internal class RemotingServicesManagerConfigurationHandler : IConfigurationSectionHandler
    {

        #region IConfigurationSectionHandler Members

        public object Create(object parent, object configContext, XmlNode section)
        {
            return new RemotingServicesManagerConfiguration(section);
        }
        #endregion

    }
}
