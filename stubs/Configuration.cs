// Stand-in for the configuration component of BrariVan! Core, which is not part of this source.
namespace BrariVan.Core.Configuration
{
    #region Directives

    using System;
    using System.Collections;
    using System.Configuration;
    using System.Globalization;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;

    using BrariVan.Framework.Component;
    using BrariVan.Utility.Common.Logging;
    #endregion

    /// <summary>
    /// Writes timestamped lines with their level to the log.
    /// </summary>
    public static class ConfigurationLog
    {
        #region Methods

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        public static void Error(Exception exception, string message)
        {
            Write("ERROR", exception == null ? message : message + Environment.NewLine + exception);
        }

        /// <summary>
        /// Stands in for an entry in the Windows event log: the line is marked so.
        /// </summary>
        public static void WindowsEventErrorForce(string message)
        {
            Write("ERROR [Windows event log]", message);
        }

        private static void Write(string level, string message)
        {
            Log.Write(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message));
        }

        #endregion
    }

    /// <summary>
    /// Settings of the component that this process hosts.
    /// </summary>
    public static class RampComponentConfiguration
    {
        #region Properties

        public static string RemoteServiceName
        {
            get { return _remoteServiceName; }
            set { _remoteServiceName = value; }
        }

        #endregion

        #region Methods

        public static LoggingConfiguration GetLoggingConfiguration()
        {
            return new LoggingConfiguration(ConfigurationManager.AppSettings["LogFile"]);
        }

        #endregion

        #region Private Fields

        private static string _remoteServiceName;
        #endregion
    }

    /// <summary>
    /// A connection to the configuration service at appSettings ConfigurationServiceUrl.
    /// </summary>
    public sealed class ConfigurationFactory : IDisposable
    {
        #region Constructors

        private ConfigurationFactory()
        {
            // Named apart from the channel of a hosted component in the same process.
            IDictionary properties = new Hashtable();
            properties["name"] = ClientChannelName;
            _channel = new TcpClientChannel(properties, null);
            ChannelServices.RegisterChannel(_channel, false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects and makes one remote call, so it throws when the configuration service does not
        /// answer.
        /// </summary>
        public static ConfigurationFactory GetInstance()
        {
            ConfigurationFactory connection = new ConfigurationFactory();
            try
            {
                ConfigurationService service = (ConfigurationService)Activator.GetObject(typeof(ConfigurationService), ConfigurationManager.AppSettings["ConfigurationServiceUrl"]);
                service.GetSetting("RemotingServiceName");
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            ChannelServices.UnregisterChannel(_channel);
        }

        #endregion

        #region Private Fields

        private const string ClientChannelName = "ConfigurationClient";
        private readonly TcpClientChannel _channel;
        #endregion
    }

    /// <summary>
    /// The remote object of the configuration service: answers a setting by key from the
    /// appSettings of the process that hosts it.
    /// </summary>
    public class ConfigurationService : MarshalByRefObject
    {
        public string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }

    /// <summary>
    /// The configuration component: publishes ConfigurationService at "Configuration" over TCP on
    /// appSettings RemotingServicePort.
    /// </summary>
    public class ConfigurationServer : IRemoteServer
    {
        #region Methods

        public void Start()
        {
            IDictionary properties = new Hashtable();
            properties["name"] = ServerChannelName;
            properties["port"] = ConfigurationManager.AppSettings["RemotingServicePort"];
            _channel = new TcpServerChannel(properties, null);
            ChannelServices.RegisterChannel(_channel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ConfigurationService), ObjectUri, WellKnownObjectMode.Singleton);
        }

        public void Stop()
        {
            ChannelServices.UnregisterChannel(_channel);
        }

        #endregion

        #region Private Fields

        private const string ServerChannelName = "ConfigurationServer";
        private const string ObjectUri = "Configuration";
        private TcpServerChannel _channel;
        #endregion
    }
}
