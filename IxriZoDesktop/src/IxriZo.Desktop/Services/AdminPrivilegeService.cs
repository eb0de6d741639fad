/*
 * Reports whether the process has administrator rights by checking the current Windows identity
 * against the built-in Administrators role.
 */
using System.Security.Principal;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public class AdminPrivilegeService : IAdminPrivilegeService
{
    public bool IsRunningAsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
