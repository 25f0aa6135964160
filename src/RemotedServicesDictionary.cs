namespace BrariVan.Tool.RemotingServicesManager
{
    #region Directives

    using System.Collections.Generic;
    using BrariVan.Framework.Component;

    #endregion Directives
    /// <summary>
    /// Dictionary holding hosted components information
    /// </summary>
    internal class RemotedServicesDictionary : Dictionary<string, IRemoteServer>
    { }
}
