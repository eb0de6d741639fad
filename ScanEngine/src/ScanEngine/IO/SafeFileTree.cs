namespace IxriZo.ScanEngine.IO;

/// <summary>
/// Walks a folder tree lazily without following reparse points (symbolic links, junctions),
/// so a link cannot lead the walk out of the tree or round in a loop. A directory that cannot
/// be listed is skipped and reported instead of ending the walk.
/// </summary>
public static class SafeFileTree
{
    /// <summary>
    /// IgnoreInaccessible is false, so access errors throw and are reported through
    /// onSkippedDirectory instead of being skipped silently.
    /// </summary>
    private static readonly EnumerationOptions Options = new()
    {
        AttributesToSkip = FileAttributes.ReparsePoint,
        IgnoreInaccessible = false,
    };

    public static IEnumerable<FileInfo> Files(
        string root,
        string? searchPattern = null,
        CancellationToken cancellationToken = default,
        Action<string, Exception>? onSkippedDirectory = null)
    {
        // A missing root yields nothing and does not invoke the callback.
        if (!Directory.Exists(root))
        {
            yield break;
        }

        // An explicit stack instead of recursion, so deep trees cannot overflow the call stack.
        var pending = new Stack<DirectoryInfo>();
        pending.Push(new DirectoryInfo(root));

        while (pending.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var directory = pending.Pop();

            FileInfo[] files;
            DirectoryInfo[] subdirectories;
            try
            {
                // Both listings happen before anything is yielded, so a failure in either skips
                // the whole directory, its files included. The search pattern filters files only;
                // every subdirectory is still walked.
                files = directory.GetFiles(searchPattern ?? "*", Options);
                subdirectories = directory.GetDirectories("*", Options);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                onSkippedDirectory?.Invoke(directory.FullName, ex);
                continue;
            }

            foreach (var subdirectory in subdirectories)
            {
                pending.Push(subdirectory);
            }

            // Lazy: a caller that stops early leaves the remaining directories unlisted.
            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return file;
            }
        }
    }
}
