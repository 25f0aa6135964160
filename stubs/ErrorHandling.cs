// Stand-in for the error handling of the BrariVan! Framework, which is not part of this source.
namespace BrariVan.Framework.ErrorHandling
{
    #region Directives

    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    #endregion

    /// <summary>
    /// The message of the error code held by the field it marks. The {n} placeholders are filled
    /// from the parameters of the exception.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultErrorMessageAttribute : Attribute
    {
        #region Constructors

        public DefaultErrorMessageAttribute(string message)
        {
            _message = message;
        }

        #endregion

        #region Properties

        public string Message
        {
            get { return _message; }
        }

        #endregion

        #region Private Fields

        private readonly string _message;
        #endregion
    }

    /// <summary>
    /// Codes of errors common to all of BrariVan!. Each assembly derives its own codes.
    /// </summary>
    [Serializable]
    public class ErrorCode
    {
        #region Public Fields

        [DefaultErrorMessage("The configuration is not valid.")]
        public static readonly ErrorCode ConfigurationError = new ErrorCode("Framework.ErrorHandling.001");

        [DefaultErrorMessage("A component could not be initialized: {0}")]
        public static readonly ErrorCode ComponentInitializationError = new ErrorCode("Framework.ErrorHandling.002");
        #endregion

        #region Constructors

        protected ErrorCode(string code)
        {
            _code = code;
        }

        #endregion

        #region Properties

        public string Code
        {
            get { return _code; }
        }

        /// <summary>
        /// The DefaultErrorMessage of the static field of this code's type that holds this code.
        /// </summary>
        public string DefaultMessage
        {
            get
            {
                foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    ErrorCode value = field.GetValue(null) as ErrorCode;
                    DefaultErrorMessageAttribute attribute = (DefaultErrorMessageAttribute)Attribute.GetCustomAttribute(field, typeof(DefaultErrorMessageAttribute));
                    if (value != null && value._code == _code && attribute != null)
                    {
                        return attribute.Message;
                    }
                }
                return _code;
            }
        }

        #endregion

        #region Private Fields

        private readonly string _code;
        #endregion
    }

    /// <summary>
    /// Base of the exceptions of BrariVan!: its message is the default message of its error code.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        #region Constructors

        public BaseException() : base() { }

        public BaseException(ErrorCode code, params object[] parameters) : this(null, code, parameters) { }

        public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(FormatMessage(code, parameters), wrappedException)
        {
            _errorCode = code;
        }

        public BaseException(Exception wrappedException) : base(wrappedException.Message, wrappedException) { }

        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Properties

        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        #endregion

        #region Methods

        private static string FormatMessage(ErrorCode code, object[] parameters)
        {
            string message = code.DefaultMessage;
            return (parameters != null && parameters.Length > 0) ? string.Format(message, parameters) : message;
        }

        #endregion

        #region Private Fields

        private readonly ErrorCode _errorCode;
        #endregion
    }
}
