/*
 * Lists startup entries and switches one off or on; StartupManagerViewModel picks DisableAsync or
 * EnableAsync from the item's IsEnabled, then reloads the list.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface IStartupManagerService
{
    Task<IReadOnlyList<ManagedStartupItem>> GetItemsAsync(CancellationToken cancellationToken = default);

    Task<StartupToggleResult> DisableAsync(ManagedStartupItem item, CancellationToken cancellationToken = default);

    Task<StartupToggleResult> EnableAsync(ManagedStartupItem item, CancellationToken cancellationToken = default);
}
