namespace Brarebex.EvdaDor.Management
{
    /// <summary>
    /// An action that starts or stops the services of a gateway role.
    /// </summary>
    public enum RoleAction
    {
        Start,

        Stop,

        Restart
    }
}
