/*
 * Keeps three separate items, the signed-in session, the device licence key and the last licence
 * snapshot, each with its own load, save and clear.
 */
using IxriZo.Desktop.Models;

namespace IxriZo.Desktop.Services.Interfaces;

public interface ISessionStore
{
    SessionInfo? Load();

    void Save(SessionInfo session);

    void Clear();

    string? LoadDeviceLicenseKey();

    void SaveDeviceLicenseKey(string licenseKey);

    void ClearDeviceLicenseKey();

    LicenseSnapshot? LoadLicenseSnapshot();

    void SaveLicenseSnapshot(LicenseSnapshot snapshot);

    void ClearLicenseSnapshot();
}
