using System;
using System.ServiceModel;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Tells callers the version of the server's web services.
    /// </summary>
    [ServiceContract]
    public interface IVersionController
    {
        [OperationContract]
        Version GetVersion();
    }
}
