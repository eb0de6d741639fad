namespace IxriZo.Desktop.Models;

/// <summary>Files of the same size and content; the first path is the copy that is kept.</summary>
public class DuplicateFileGroup
{
    public long SizeBytes { get; init; }

    /// <summary>
    /// Order matters: the first path is the kept copy, so don't re-sort this list.
    /// </summary>
    public required IReadOnlyList<string> FilePaths { get; init; }
}
