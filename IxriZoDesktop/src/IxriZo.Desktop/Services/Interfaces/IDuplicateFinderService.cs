/*
 * Finds groups of same-size, same-content files under a folder and sends chosen paths to the
 * Recycle Bin, reporting counts and freed bytes.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface IDuplicateFinderService
{
    Task<IReadOnlyList<DuplicateFileGroup>> ScanAsync(string rootPath, CancellationToken cancellationToken = default);

    Task<JunkCleanupOutcome> DeleteToRecycleBinAsync(IReadOnlyList<string> filePaths, CancellationToken cancellationToken = default);
}
