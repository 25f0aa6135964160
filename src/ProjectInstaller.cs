/*
 * Registers the executable as a Windows service when the .NET install tooling finds this
 * RunInstaller-marked class. It adds a process installer running under LocalSystem and a service
 * installer. The constructor first builds both with designer defaults. It then overwrites the
 * service's name, display name and description with appSettings values read from the assembly's
 * own configuration file.
 */
namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Configuration.Install;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Xml;
    using System.Xml.XPath;

    using BrariVan.Framework.Component;
    using BrariVan.Utility.Common;
    #endregion

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Constructors

        public ProjectInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
            // Must follow InitializeComponent, because it writes into
            // RemotingServicesManagerInstaller, which exists only once InitializeComponent has
            // created it.
            LoadServiceIdentification();
        }

        #endregion

        #region Methods

        private void LoadServiceIdentification()
        {
            try
            {
                string location = Assembly.GetExecutingAssembly().Location;
                // The assembly path plus ".config" names its application configuration file, e.g.
                // Tool.exe gives Tool.exe.config.
                string configurationFile = location + ".config";
                XPathDocument doc;
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document containing a DTD makes the reader throw, and with no resolver no
                // external entity is fetched.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(configurationFile, settings))
                {
                    doc = new XPathDocument(reader);
                }
                XPathNavigator nav = doc.CreateNavigator();

                string query = "configuration/appSettings/add[@key='RemotingServiceName']";
                XPathNavigator node = nav.SelectSingleNode(query);
                // If the add element is absent, SelectSingleNode returns null and this call
                // throws. If only the value attribute is absent, the navigator stays on the
                // element and Value yields its text instead.
                node.MoveToAttribute("value", string.Empty);
                RemotingServicesManagerInstaller.ServiceName = node.Value;

                nav.MoveToRoot();
                query = "configuration/appSettings/add[@key='RemotingServiceDisplayName']";
                node = nav.SelectSingleNode(query);
                node.MoveToAttribute("value", string.Empty);
                RemotingServicesManagerInstaller.DisplayName = node.Value;

                nav.MoveToRoot();
                query = "configuration/appSettings/add[@key='RemotingServiceDescription']";
                node = nav.SelectSingleNode(query);
                node.MoveToAttribute("value", string.Empty);
                RemotingServicesManagerInstaller.Description = node.Value;
            }
            catch(System.Exception ex)
            {
                // Any failure, including a missing key, surfaces as ServiceInstallerError wrapping
                // the original exception, so the constructor fails rather than keeping the
                // designer defaults.
                throw new RemotingServicesManagerException(ex, RemotingServicesManagerErrorCode.ServiceInstallerError);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.RemotingServicesManagerInstaller = new System.ServiceProcess.ServiceInstaller();
            //
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            //
            // RemotingServicesManagerInstaller
            //
            this.RemotingServicesManagerInstaller.Description = "Exposes BrariVan! Remote Services";
            this.RemotingServicesManagerInstaller.ServiceName = @"RemotingServicesManager";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.RemotingServicesManagerInstaller});

        }
        #endregion

        #endregion

        #region Private Fields

        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller RemotingServicesManagerInstaller;
        #endregion
    }
}
