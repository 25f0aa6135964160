namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using BrariVan.Framework.ErrorHandling;
    #endregion

    /// <summary>
    /// Exceptions thrown by this assembly.
    /// </summary>
    public class RemotingServicesManagerException : BaseException
    {
        #region   Constructors

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public RemotingServicesManagerException() : base() { }

        /// <summary>
        /// Constructor with BaseException.ErrorCode as argument.
        /// </summary>
        /// <param name="code">Error code identifier.</param>
        /// <param name="parameters">List of parameters</param>
        public RemotingServicesManagerException(ErrorCode code, params object[] parameters) : base(code, parameters) { }

        /// <summary>
        /// Constructor with Exception to wrap and BaseException.ErrorCode and parameters.
        /// </summary>
        /// <param name="wrappedException">Exception instance to wrap.</param>
        /// <param name="code">Error code identifier.</param>
        /// <param name="parameters">List of parameters</param>
        public RemotingServicesManagerException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }

        /// <summary>
        /// Constructor with Exception as argument
        /// </summary>
        /// <param name="wrappedException">Exception instance to wrap.</param>
        public RemotingServicesManagerException(Exception wrappedException) : base(wrappedException) { }

        /// <summary>
        /// Needed so the exception can be deserialized, for example when it crosses a remoting
        /// boundary.
        /// </summary>
        protected RemotingServicesManagerException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
