/*
 * Stores three separate pieces of per-user state, each in its own file in one directory: the
 * signed-in session, a remembered device license key and a license snapshot. Each is protected
 * with Windows DPAPI in current-user scope. Every Save converts its value to bytes (JSON for the
 * two objects, UTF-8 for the key), protects them and overwrites the file. Every Load reverses
 * those steps and turns any failure into null plus a logged warning, whether the file is missing
 * or its bytes fail to decrypt or parse. Save and Clear let their exceptions reach the caller.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using IxriZo.Desktop.Models;
using IxriZo.Desktop.Services.Interfaces;

namespace IxriZo.Desktop.Services;

public class SessionStore : ISessionStore
{
    private readonly string _filePath;
    private readonly string _deviceLicenseFilePath;
    private readonly string _licenseSnapshotFilePath;
    private readonly ILogger<SessionStore> _logger;

    /// <summary>
    /// Uses a fixed folder under the user's local application data; the internal overload accepts
    /// any directory instead.
    /// </summary>
    public SessionStore(ILogger<SessionStore> logger)
        : this(logger, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Wise Cleaner"))
    {
    }

    internal SessionStore(ILogger<SessionStore> logger, string directory)
    {
        _logger = logger;

        // Created up front so later writes need no existence check; CreateDirectory does nothing
        // when the folder is already there.
        Directory.CreateDirectory(directory);
        _filePath = Path.Combine(directory, "session.dat");
        _deviceLicenseFilePath = Path.Combine(directory, "device-license.dat");
        _licenseSnapshotFilePath = Path.Combine(directory, "license-snapshot.dat");
    }

    public SessionInfo? Load()
    {
        try
        {
            if (!File.Exists(_filePath))
            {
                return null;
            }

            var encrypted = File.ReadAllBytes(_filePath);
            // Current-user scope ties decryption to the Windows account that saved the file, so
            // bytes written under another account throw here and end in the catch as null.
            var decrypted = ProtectedData.Unprotect(encrypted, optionalEntropy: null, DataProtectionScope.CurrentUser);

            // Deserialize yields null when the payload is the JSON literal null, which callers see
            // the same as having no cached session.
            return JsonSerializer.Deserialize<SessionInfo>(decrypted);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not load the cached session; the user will need to sign in again.");
            return null;
        }
    }

    public void Save(SessionInfo session)
    {
        // Replaces any earlier session in full; serialization, protection and write errors are not
        // caught here.
        var serialized = JsonSerializer.SerializeToUtf8Bytes(session);
        var encrypted = ProtectedData.Protect(serialized, optionalEntropy: null, DataProtectionScope.CurrentUser);

        File.WriteAllBytes(_filePath, encrypted);
    }

    public void Clear()
    {
        // Clearing when no file exists does nothing, so Clear can be called any number of times.
        if (File.Exists(_filePath))
        {
            File.Delete(_filePath);
        }
    }

    public string? LoadDeviceLicenseKey()
    {
        try
        {
            if (!File.Exists(_deviceLicenseFilePath))
            {
                return null;
            }

            var encrypted = File.ReadAllBytes(_deviceLicenseFilePath);
            var decrypted = ProtectedData.Unprotect(encrypted, optionalEntropy: null, DataProtectionScope.CurrentUser);

            // The key comes back exactly as saved because SaveDeviceLicenseKey encodes it with the
            // same UTF-8 encoding.
            return Encoding.UTF8.GetString(decrypted);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not load the remembered device license key.");
            return null;
        }
    }

    public void SaveDeviceLicenseKey(string licenseKey)
    {
        var plaintext = Encoding.UTF8.GetBytes(licenseKey);
        var encrypted = ProtectedData.Protect(plaintext, optionalEntropy: null, DataProtectionScope.CurrentUser);

        File.WriteAllBytes(_deviceLicenseFilePath, encrypted);
    }

    public void ClearDeviceLicenseKey()
    {
        if (File.Exists(_deviceLicenseFilePath))
        {
            File.Delete(_deviceLicenseFilePath);
        }
    }

    public LicenseSnapshot? LoadLicenseSnapshot()
    {
        try
        {
            if (!File.Exists(_licenseSnapshotFilePath))
            {
                return null;
            }

            var encrypted = File.ReadAllBytes(_licenseSnapshotFilePath);
            var decrypted = ProtectedData.Unprotect(encrypted, optionalEntropy: null, DataProtectionScope.CurrentUser);

            // Same pattern as Load: any read, decrypt or parse failure falls into the catch and
            // returns null rather than throwing.
            return JsonSerializer.Deserialize<LicenseSnapshot>(decrypted);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not load the cached license snapshot; display continuity across this restart will be reduced, nothing else is affected.");
            return null;
        }
    }

    public void SaveLicenseSnapshot(LicenseSnapshot snapshot)
    {
        var serialized = JsonSerializer.SerializeToUtf8Bytes(snapshot);
        var encrypted = ProtectedData.Protect(serialized, optionalEntropy: null, DataProtectionScope.CurrentUser);

        File.WriteAllBytes(_licenseSnapshotFilePath, encrypted);
    }

    public void ClearLicenseSnapshot()
    {
        if (File.Exists(_licenseSnapshotFilePath))
        {
            File.Delete(_licenseSnapshotFilePath);
        }
    }
}
