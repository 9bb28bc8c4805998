/*
 * Records, per role id, whether a machine key has been configured.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    [System.Serializable]
    public class MachineKeyStatus
    {
        public string RoleId { get; set; }

        public bool IsConfigured { get; set; }
    }
}
