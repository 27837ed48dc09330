/*
 * Reports the device form factor and platform as plain strings.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public interface IFormFactor
    {
        string GetFormFactor();
        string GetPlatform();
    }
}
