using System.Reflection;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyProduct("EvdaDor Server Core")]
[assembly: AssemblyDescription("EvdaDor Server Core")]
[assembly: AssemblyCompany("Example Software GmbH")]
[assembly: AssemblyInformationalVersion("13.2.21327.1706 - Release - LCSAJ:GL5V-6E3L-K:Z-6685-4807-9705")]
