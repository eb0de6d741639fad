/*
 * Checks that the file walk reaches nested files but not those behind a directory symbolic link,
 * and that it yields nothing for a missing root.
 */
using IxriZo.ScanEngine.IO;

namespace IxriZo.Tests.ScanEngine;

public class SafeFileTreeTests
{
    [Fact]
    public void Files_WalksNestedFolders_WithoutFollowingLinks()
    {
        using var tree = new TempDirectory();
        using var outside = new TempDirectory();
        var top = tree.File("top.txt");
        var deep = tree.File(Path.Combine("a", "b", "deep.txt"));
        outside.File("elsewhere.txt");
        // A link inside the tree to another folder; elsewhere.txt must not appear.
        Directory.CreateSymbolicLink(Path.Combine(tree.Path, "link"), outside.Path);

        var found = SafeFileTree.Files(tree.Path).Select(f => f.FullName).Order().ToList();

        Assert.Equal(new[] { deep, top }.Order(), found);
    }

    [Fact]
    public void Files_OfAMissingRoot_IsEmpty()
    {
        Assert.Empty(SafeFileTree.Files(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
    }
}
