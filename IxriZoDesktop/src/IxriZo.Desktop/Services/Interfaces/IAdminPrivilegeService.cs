/*
 * Lets callers ask whether the app runs elevated; AdminPrivilegeService answers it.
 */
namespace IxriZo.Desktop.Services.Interfaces;

public interface IAdminPrivilegeService
{
    bool IsRunningAsAdministrator();
}
