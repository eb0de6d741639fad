namespace IxriZo.Tests;

/// <summary>A fresh folder under the system temp folder, removed with everything in it.</summary>
public sealed class TempDirectory : IDisposable
{
    /// <summary>
    /// A new uniquely named folder per instance, so tests share no files.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("ixrizo-tests-").FullName;

    public string File(string relativePath, string content = "")
    {
        var path = System.IO.Path.Combine(Path, relativePath);
        // Creates missing parent folders, so relative paths may contain subfolders.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
