/*
 * Reads the version from this assembly's name, falling back to "0.0.0" when none is set.
 */
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public class MachineIdentityService : IMachineIdentityService
{
    public string GetAppVersion()
    {
        return typeof(MachineIdentityService).Assembly.GetName().Version?.ToString() ?? "0.0.0";
    }
}
