/*
 * Declares no members; AiDoctorService implements it as an empty class.
 */
namespace IxriZo.Desktop.Services.Interfaces;

public interface IAiDoctorService
{
}
