using System;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// A file that another Web Portal role holds, with the address of that role.
    /// </summary>
    public sealed class RemoteLargeFileInfo
    {
        public RemoteLargeFileInfo(Uri roleAddress, LargeFileInfo info)
        {
            RoleAddress = roleAddress;
            Info = info;
        }

        public Uri RoleAddress { get; }

        public LargeFileInfo Info { get; }
    }
}
