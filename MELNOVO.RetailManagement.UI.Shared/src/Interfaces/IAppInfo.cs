/*
 * Exposes the app's version as a single string for display.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Interfaces
{
    public interface IAppInfo
    {
        string VersionString { get; }
    }
}
