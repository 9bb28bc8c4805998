using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A connection to a web role that runs the web portal.
    /// </summary>
    [Serializable]
    public class WebRoleConnection : RoleConnection
    {
    }
}
