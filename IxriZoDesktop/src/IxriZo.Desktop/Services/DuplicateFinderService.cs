/*
 * Finds files with identical content under a folder and sends chosen files to the Recycle Bin
 * through the Windows shell. ScanAsync first buckets every non-empty file by byte length, then
 * hashes only the buckets that hold two or more paths with SHA-256, so files with a unique size
 * are never opened. Files whose hashes match are reported as a group. DeleteToRecycleBinAsync
 * packs the paths into one shell delete request and counts the result all-or-nothing. Both entry
 * points run their work on the thread pool.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.ScanEngine.IO;

namespace IxriZo.Desktop.Services
{
    public class DuplicateFinderService : IDuplicateFinderService
    {
        private readonly ILogger<DuplicateFinderService> _logger;

        /// <summary>
        /// Fields follow the Win32 SHFILEOPSTRUCT in order, and the string fields are marshaled as
        /// wide-character pointers to match the Unicode import below. For a delete, only the
        /// operation, source list and flags are set, and the other fields stay at their defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public nint hwnd;
            public uint wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public nint hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Returns 0 on success, and because the struct is passed by ref, the shell writes
        /// fAnyOperationsAborted back into it after the call.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

        private const uint FO_DELETE = 3;
        /// <summary>
        /// Allow-undo is what makes a delete go to the Recycle Bin instead of being permanent; the
        /// other three flags suppress the confirmation prompt, progress dialog and error dialogs so
        /// the call runs without user interaction.
        /// </summary>
        private const ushort FOF_ALLOWUNDO      = 0x0040;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_SILENT         = 0x0004;
        private const ushort FOF_NOERRORUI      = 0x0400;

        public DuplicateFinderService(ILogger<DuplicateFinderService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The returned groups hold only paths whose bytes hashed equal; a file that cannot be
        /// sized or read is left out rather than failing the scan. Cancellation is checked once per
        /// enumerated file and once per size bucket, so it is not checked while a single large file
        /// is being hashed.
        /// </summary>
        public Task<IReadOnlyList<DuplicateFileGroup>> ScanAsync(string rootPath, CancellationToken cancellationToken = default)
            => Task.Run(() =>
            {
                var filesBySize = new Dictionary<long, List<string>>();

                foreach (var file in EnumerateFilesSafe(rootPath))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    long size;
                    try { size = file.Length; }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { continue; }

                    // Empty files all share size 0 and the same hash, so without this skip every
                    // empty file would form one large duplicate group.
                    if (size == 0) continue;

                    if (!filesBySize.TryGetValue(size, out var paths))
                    {
                        paths = new List<string>();
                        filesBySize[size] = paths;
                    }
                    paths.Add(file.FullName);
                }

                var groups = new List<DuplicateFileGroup>();

                foreach (var (size, paths) in filesBySize)
                {
                    // A size held by a single file cannot have a duplicate, so this check skips
                    // hashing for most files on a typical disk.
                    if (paths.Count < 2) continue;

                    cancellationToken.ThrowIfCancellationRequested();

                    var filesByHash = new Dictionary<string, List<string>>();

                    foreach (var p in paths)
                    {
                        var hash = TryComputeHash(p);
                        // An unreadable file simply drops out of its bucket; if only one readable
                        // file remains, no group is produced for that size.
                        if (hash is null) continue;

                        if (!filesByHash.TryGetValue(hash, out var hashGroup))
                        {
                            hashGroup = new List<string>();
                            filesByHash[hash] = hashGroup;
                        }
                        hashGroup.Add(p);
                    }

                    // A size bucket can split into several groups. For example, four 10-byte files
                    // with hashes A, A, B, C yield one group of two paths, and the B and C files
                    // are discarded.
                    foreach (var dupGroup in filesByHash.Values)
                    {
                        if (dupGroup.Count >= 2)
                        {
                            groups.Add(new DuplicateFileGroup
                            {
                                SizeBytes = size,
                                FilePaths = dupGroup,
                            });
                        }
                    }
                }

                return (IReadOnlyList<DuplicateFileGroup>)groups;
            }, cancellationToken);

        public Task<JunkCleanupOutcome> DeleteToRecycleBinAsync(IReadOnlyList<string> filePaths, CancellationToken cancellationToken = default)
            => Task.Run(() =>
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();

                int deleted = 0, failed = 0;
                long recovered = 0;

                var existing = new List<(string Path, long Size)>();
                foreach (var p in filePaths)
                {
                    try
                    {
                        var fi = new FileInfo(p);
                        // Only paths that still exist are kept, and their lengths are captured now
                        // because after deletion they can no longer be read for RecoveredBytes.
                        if (fi.Exists) existing.Add((p, fi.Length));
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                }

                if (existing.Count == 0)
                {
                    sw.Stop();
                    return new JunkCleanupOutcome
                    {
                        DeletedCount = 0, SkippedLockedCount = 0, FailedCount = 0,
                        RecoveredBytes = 0, Duration = sw.Elapsed,
                    };
                }

                // The shell expects pFrom as a list of paths separated by nulls and ended by an
                // extra null, so ["a","b"] becomes "a\0b\0\0". The second trailing null comes from
                // the marshaler's own terminator.
                var pathBlock = string.Join('\0', existing.Select(e => e.Path)) + "\0\0";

                var op = new SHFILEOPSTRUCT
                {
                    wFunc  = FO_DELETE,
                    pFrom  = pathBlock,
                    fFlags = (ushort)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI),
                };

                var result = SHFileOperation(ref op);
                // One shell call covers every path, so the outcome is counted as a whole: either
                // all existing files count as deleted with their summed sizes, or all count as
                // failed, with nothing recovered.
                if (result == 0 && !op.fAnyOperationsAborted)
                {
                    deleted   = existing.Count;
                    recovered = existing.Sum(e => e.Size);
                }
                else
                {
                    _logger.LogWarning(
                        "SHFileOperation for duplicate deletion returned {Result}, aborted={Aborted}.",
                        result, op.fAnyOperationsAborted);
                    failed = existing.Count;
                }

                sw.Stop();
                return new JunkCleanupOutcome
                {
                    DeletedCount      = deleted,
                    SkippedLockedCount= 0,
                    FailedCount       = failed,
                    RecoveredBytes    = recovered,
                    Duration          = sw.Elapsed,
                };
            }, cancellationToken);

        // ── Helpers ───────────────────────────────────────────────────────────

        private static string? TryComputeHash(string path)
        {
            try
            {
                using var fs = File.OpenRead(path);
                // The whole file is streamed through SHA-256 and rendered as a hex string, which
                // then serves as the dictionary key for grouping within a size bucket.
                return Convert.ToHexString(SHA256.HashData(fs));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Enumeration is lazy, so ScanAsync reads files one at a time as its loop advances.
        /// </summary>
        private static IEnumerable<FileInfo> EnumerateFilesSafe(string path)
        {
            return SafeFileTree.Files(path);
        }
    }
}
