/*
 * Checks that the duplicate finder groups only files with identical content, across subfolders,
 * leaving out a same-size file with other content and the empty files.
 */
using Microsoft.Extensions.Logging.Abstractions;
using IxriZo.Desktop.Services;

namespace IxriZo.Tests.Desktop;

public class DuplicateFinderTests
{
    [Fact]
    public async Task Scan_GroupsFilesWithTheSameContent_AndNothingElse()
    {
        using var folder = new TempDirectory();
        var original = folder.File("report.txt", "same text");
        var copy = folder.File(Path.Combine("backup", "report (copy).txt"), "same text");
        folder.File("other.txt", "more text");   // same size, other content
        folder.File("empty-1.txt");
        folder.File("empty-2.txt");

        var groups = await new DuplicateFinderService(NullLogger<DuplicateFinderService>.Instance).ScanAsync(folder.Path);

        var group = Assert.Single(groups);
        Assert.Equal(9, group.SizeBytes);
        // Order() makes the comparison independent of the order in which the finder lists paths.
        Assert.Equal(new[] { original, copy }.Order(), group.FilePaths.Order());
    }
}
