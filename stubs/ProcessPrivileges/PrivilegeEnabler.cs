// Stand-in for the ProcessPrivileges library, which no package registry here serves. Enabling a
// privilege in a process token belongs to Windows, which is not here, so this enabler holds the
// members the program calls and changes nothing.
using System;
using System.Diagnostics;

namespace ProcessPrivileges
{
    public enum Privilege
    {
        Backup,
        Shutdown,
        TakeOwnership
    }

    public sealed class PrivilegeEnabler : IDisposable
    {
        public PrivilegeEnabler(Process process, params Privilege[] privileges)
        {
        }

        public void Dispose()
        {
        }
    }
}
