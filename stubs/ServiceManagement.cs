// Stand-in for the service management of BrariVan! Core, which is not part of this source.
namespace BrariVan.Core.ServiceManagement
{
    #region Directives

    using System;
    using System.Configuration;
    using System.Net.Sockets;
    #endregion

    public enum ServiceStatus
    {
        Available,
        Unavailable,
    }

    public static class ServicesNames
    {
        public const string Configuration = "Configuration";

        /// <summary>
        /// The Windows service name of a BrariVan! service: appSettings "&lt;name&gt;ServiceName".
        /// </summary>
        public static string GetWindowsServiceName(string name)
        {
            return ConfigurationManager.AppSettings[name + "ServiceName"];
        }
    }

    public static class DatabaseServiceManager
    {
        #region Properties

        /// <summary>
        /// The database server, host:port, from appSettings DatabaseServer.
        /// </summary>
        public static string DatabaseLocalDefaultConnectionInfo
        {
            get { return ConfigurationManager.AppSettings["DatabaseServer"]; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Available when a TCP connection to the database server opens within a short time.
        /// </summary>
        public static ServiceStatus GetDatabaseServiceStatus()
        {
            string[] hostAndPort = DatabaseLocalDefaultConnectionInfo.Split(':');
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    bool connected = client.ConnectAsync(hostAndPort[0], int.Parse(hostAndPort[1])).Wait(ConnectTimeoutMillis);
                    return connected ? ServiceStatus.Available : ServiceStatus.Unavailable;
                }
                catch (AggregateException)
                {
                    return ServiceStatus.Unavailable;
                }
            }
        }

        #endregion

        #region Private Fields

        private const int ConnectTimeoutMillis = 2000;
        #endregion
    }
}
