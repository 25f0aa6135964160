/*
 * Defines the fixed set of error codes this tool attaches to RemotingServicesManagerException,
 * each a string identifier paired with a default message template. The constructor is private, so
 * the static fields are the only instances and codes cannot be created elsewhere.
 */
namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System;
    using BrariVan.Framework.ErrorHandling;
    #endregion

    /// <summary>
    /// Codes of errors specific to this assembly.
    /// </summary>
    [Serializable]
    public sealed class RemotingServicesManagerErrorCode : ErrorCode
    {
        /// <summary>
        /// Passes the identifier to the ErrorCode base; only the static fields below call it.
        /// </summary>
        private RemotingServicesManagerErrorCode(string code)
            : base(code)
        {
        }

        /// <summary>
        /// Each identifier shares the prefix "Core.RemotingServicesManager." with its own
        /// three-digit suffix. Placeholders {0} and {1} line up with the parameters given after the
        /// code; StopServices, for instance, passes one formatted string with
        /// StoppingRemotedServicesThreadError.
        /// </summary>
        [DefaultErrorMessage("Could not create the service class {0} for component {1}. Component {0} will not be exposed remotely")]
        public static readonly RemotingServicesManagerErrorCode CouldNotCreateServiceClass = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.001");

        [DefaultErrorMessage("The RemotingServicesManager could not expose any remote service. RemotingServicesManager is shutting down. ")]
        public static readonly RemotingServicesManagerErrorCode NoServiceExposed = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.002");

        /// <summary>
        /// Run raises this with no parameters, wrapping whatever stopped startup.
        /// </summary>
        [DefaultErrorMessage("An error occured while exposing Component {0} of ServiceClassName {1}.`")]
        public static readonly RemotingServicesManagerErrorCode ErrorExposingServiceRemotely = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.003");

        [DefaultErrorMessage("An error occured while stopping thread for remoted service: {0}")]
        public static readonly RemotingServicesManagerErrorCode StoppingRemotedServicesThreadError = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.004");

        [DefaultErrorMessage("Error occured while stopping the RemotedServiceManager windows service.")]
        public static readonly RemotingServicesManagerErrorCode StoppingWindowsServiceError = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.005");

        /// <summary>
        /// Raised by ProjectInstaller when reading the service identity fails.
        /// </summary>
        [DefaultErrorMessage("Error installing service")]
        public static readonly RemotingServicesManagerErrorCode ServiceInstallerError = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.006");

        /// <summary>
        /// Raised by RemotingServicesManagerConfiguration when either name is blank after trimming.
        /// </summary>
        [DefaultErrorMessage("The Service Name and Display name cannot be empty.  Enter a name and display name in the configuration file")]
        public static readonly RemotingServicesManagerErrorCode ServiceNameEmpty = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.007");

        [DefaultErrorMessage("Could not active remote service for component {0} whose class is {1}.")]
        public static readonly RemotingServicesManagerErrorCode CouldNotActivateRemotely = new RemotingServicesManagerErrorCode("Core.RemotingServicesManager.008");

    }
}
