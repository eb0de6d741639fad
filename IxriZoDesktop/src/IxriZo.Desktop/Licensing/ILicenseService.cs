/*
 * Declares no members; LicenseService implements it as an empty class.
 */
namespace IxriZo.Desktop.Licensing;

public interface ILicenseService
{
}
