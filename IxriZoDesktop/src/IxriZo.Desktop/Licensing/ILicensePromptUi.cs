/*
 * Declares no members; LicensePromptDialogService implements it as an empty class.
 */
namespace IxriZo.Desktop.Licensing;

public interface ILicensePromptUi
{
}
