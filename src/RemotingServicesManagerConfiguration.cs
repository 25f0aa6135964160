/*
 * Parses the remotingServicesManager configuration section into a service name, a display name and
 * a map from each remoted service element's name to its serverClass attribute. All parsing happens
 * in the constructor. Any failure other than this tool's own exception is wrapped as
 * ConfigurationError.
 */
namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System;
    using System.Collections.Generic;

    using System.Xml;
    #endregion

    /// <summary>
    /// Holds &lt;brarivan!:remotingServicesManager... /&gt; section resources.
    /// </summary>
    public class RemotingServicesManagerConfiguration
    {
        #region   Public Fields

        public Dictionary<string, string> RemotingServices
        {
            get { return _remotingServices; }
        }
        public const string ServerClassString = "serverClass";
        public const string RemotingServicesManagerString = "remotingServicesManager";
        public const string RemotingServicesString = "remotedServices";
        public const string ServiceNameString = "serviceName";
        public const string DisplayNameString = "displayName";

        public string ServiceName
        {
            get
            {
                return _serviceName;
            }
            private set
            {
                _serviceName = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            private set
            {
                _displayName = value;
            }
        }
        #endregion

        #region Constructors

        public RemotingServicesManagerConfiguration(XmlNode section)
        {
            try
            {
                // Comparison ignores case; a section with any other name leaves both names and the
                // map empty rather than failing.
                if (string.Compare(section.Name, RemotingServicesManagerString, true) == 0)
                {
                    // A missing attribute makes this line throw, surfacing as ConfigurationError.
                    // Blank or whitespace-only values raise ServiceNameEmpty instead.
                    ServiceName = section.Attributes[ServiceNameString].Value;
                    DisplayName = section.Attributes[DisplayNameString].Value;
                    if (ServiceName.Trim().Length <= 0 || DisplayName.Trim().Length <= 0)
                    {
                        throw new RemotingServicesManagerException(RemotingServicesManagerErrorCode.ServiceNameEmpty);
                    }
                    // Only children of the first child element are read, each keyed by element
                    // name. A repeated name makes Add throw, and so does a child lacking
                    // serverClass; both end as ConfigurationError.
                    foreach (XmlNode node in section.SelectSingleNode("*").ChildNodes)
                    {
                        if (node.NodeType != XmlNodeType.Comment)
                            _remotingServices.Add(node.Name, node.Attributes[ServerClassString].Value);
                    }
                }
            }
            catch (RemotingServicesManagerException)
            {
                // Rethrown unchanged so ServiceNameEmpty is not rewrapped as a configuration
                // error.
                throw;
            }
            catch (Exception ex)
            {
                throw new RemotingServicesManagerException(ex, BrariVan.Framework.ErrorHandling.ErrorCode.ConfigurationError);
            }

        }

        #endregion

        #region Private Fields

        private Dictionary<string, string> _remotingServices = new Dictionary<string, string>();
        private string _serviceName = String.Empty;
        private string _displayName = String.Empty;
        #endregion
    }
}
