/*
 * Reports the version of the assembly that contains this controller.
 */
using System;
using System.Reflection;

namespace Brarebex.EvdaDor.WebServices
{
    public class VersionController : IVersionController
    {
        public Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
