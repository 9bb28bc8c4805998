using System.Configuration;

namespace Brarebex.Configuration
{
    /// <summary>
    /// The base class of the configuration elements whose settings are part of an export of the
    /// configuration, so that they can be taken over into another installation.
    /// </summary>
    public abstract class ExportableConfigurationElement : ConfigurationElement
    {
    }
}
