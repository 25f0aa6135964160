// Stand-in for the common utilities of BrariVan!, which are not part of this source.
namespace BrariVan.Utility.Common
{
    #region Directives

    using System.Threading;
    #endregion

    public static class ValueUtility
    {
        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }

    public static class SystemUtility
    {
        /// <summary>
        /// Keeps the process alive for the remoting channels: blocks for good.
        /// </summary>
        public static void EnterServerMode()
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
